/*
 * Translates comma-separated pin or pad numbers through a map string shaped like
 * "(pins:pads),(pins:pads)", in either direction. Each section whose search side shares any number
 * with the query adds its whole other side once, in map order, joined with commas. Example: map
 * "(1:A),(2,3:B)" with pins "3" gives "B"; pads "B" gives "2,3"; pads "C" matches nothing and
 * returns "C" unchanged. Spaces are removed, and sections without exactly one colon are skipped.
 * An empty query returns empty before the map is read; an empty map with a non-empty query throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SingleComponentEditor.ViewModel.ModelEditor;

internal static class PinMapAsString
{
    public static string PinsToPads(string mapAsString, string pins)
    {
        return SearchFromMappings(mapAsString, pins, 0, 1);
    }

    public static string PadsToPins(string mapAsString, string pads)
    {
        return SearchFromMappings(mapAsString, pads, 1, 0);
    }

    private static string SearchFromMappings(string mapAsString, string searchNumbers, int searchSide, int resultSide)
    {
        if(string.IsNullOrEmpty(searchNumbers))
        {
            return string.Empty;
        }

        var numbersToSearch = DecodeNumbers(searchNumbers);

        var results = new List<string>();

        foreach(var section in GetPinsSections(mapAsString))
        {
            var mappings = section.Split(':');
            if(mappings.Length != 2)
            {
                continue;
            }

            var result = mappings[resultSide];

            var searchNumbersInSection = DecodeNumbers(mappings[searchSide]);
            foreach(var searchNumber in searchNumbersInSection)
            {
                if(numbersToSearch.Contains(searchNumber))
                {
                    results.Add(result);
                    break;
                }
            }
        }

        // if no result then searchNumbers remains the same
        return results.Count == 0 ? searchNumbers : string.Join(",", results);
    }

    private static string[] GetPinsSections(string pinMapAsString)
    {
        if(string.IsNullOrEmpty(pinMapAsString))
        {
            throw new ArgumentException(@"Value cannot be null or empty.", nameof(pinMapAsString));
        }
        return pinMapAsString.Replace(" ", string.Empty).TrimStart('(').TrimEnd(')').Split(new[] { "),(" }, StringSplitOptions.None);
    }

    private static string[] DecodeNumbers(string numbersAsString)
    {
        if(string.IsNullOrEmpty(numbersAsString))
        {
            return Array.Empty<string>();
        }
        return numbersAsString.Replace(" ", String.Empty).Split(',');
    }
}
