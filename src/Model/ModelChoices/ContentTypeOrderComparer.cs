/*
 * Orders content-type GUID strings by their position in a fixed list, so sorting with this
 * comparer puts the listed types first, in list order, and every unlisted, null or empty value
 * after them.
 */
#nullable enable

using System;
using System.Collections.Generic;

using DevExpress.Mvvm.Native;

namespace SingleComponentEditor.Model.ModelChoices;

public class ContentTypeOrderComparer : IComparer<string>
{
    /// <summary>
    /// Array of ContentTypes GUIDs, in the Datasheets Managers order.
    /// </summary>
    public static readonly string[] OrderedContentTypes =
    [
      "CB22DA24-E317-11DF-B822-12313F0024A2", //TechnicalData
      "152706E5-21EA-42FD-A924-BE2BA9348771", //DecisionMakingLevel1
      "CC812175-A0A1-11ED-9735-02434D045006", //DecisionMakingLevel2
      "CB09A478-E317-11DF-B822-12313F0024A2", //QualityAssurance
      "CB8A2ED6-E317-11DF-B822-12313F0024A2"  //Regulatory
    ];

    public int Compare(string x, string y)
    {
        return GetOrder(x).CompareTo(GetOrder(y));
    }

    /// <summary>
    /// Matching ignores case, so a lowercase GUID gets the same rank. For example, the fourth
    /// listed GUID ranks 3, while an unknown string ranks 5 (the list length) and so sorts after
    /// Regulatory's 4.
    /// </summary>
    public int GetOrder(string contentTypeGUID)
    {
        if (!string.IsNullOrEmpty(contentTypeGUID))
        {
            var index = OrderedContentTypes.IndexOf(item => contentTypeGUID.Equals(item, StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                return index;
            }
        }
        return OrderedContentTypes.Length;
    }
}
