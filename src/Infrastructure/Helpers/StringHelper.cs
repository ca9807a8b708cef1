/*
 * String helpers for tab characters and for tab-separated text tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Each tab becomes a space; null stays null.
        /// </summary>
        public static string ReplaceTabChar(this string value)
        {
            return value?.Replace('\t', ' ');
        }

        // Tab-separated rows, as spreadsheets put them on the clipboard.
        public static List<string[]> ToTable(string text)
        {
            var rows = (text ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
            // Drops only one trailing empty line, so "a\tb\r\n" gives the single row [a, b]; empty
            // or null text gives no rows.
            if (rows.Count > 0 && rows[rows.Count - 1].Length == 0)
            {
                rows.RemoveAt(rows.Count - 1);
            }

            return rows.Select(row => row.Split('\t')).ToList();
        }
    }
}
