/*
 * Builds and recognizes component-link parameter names. The two builders format an index into a
 * name, and the two checks share one case-insensitive pattern that yields the index and the
 * suffix.
 */
using System;
using System.Text.RegularExpressions;

namespace SingleComponentEditor
{
    // A component link is the parameter pair ComponentLink<N>Description / ComponentLink<N>URL.
    internal static class ComponentLink
    {
        private const string DescriptionSuffix = "Description";
        private const string UrlSuffix = "URL";
        private static readonly Regex namePattern = new Regex(@"^ComponentLink(\d+)(Description|URL)$", RegexOptions.IgnoreCase);

        public static string DescriptionParameterName(int index) => $"ComponentLink{index}{DescriptionSuffix}";

        public static string UrlParameterName(int index) => $"ComponentLink{index}{UrlSuffix}";

        public static bool IsDescription(string name, out int index) => IsLinkParameter(name, DescriptionSuffix, out index);

        public static bool IsUrl(string name, out int index) => IsLinkParameter(name, UrlSuffix, out index);

        /// <summary>
        /// Matches only when the whole name is the prefix, digits and a suffix, in any case, with
        /// the suffix equal to the one asked for; a null name is treated as empty and fails. The
        /// index stays 0 on any failure. Digits too large for int make TryParse fail, so
        /// ComponentLink99999999999URL returns false.
        /// </summary>
        private static bool IsLinkParameter(string name, string suffix, out int index)
        {
            index = 0;
            var match = namePattern.Match(name ?? string.Empty);
            return match.Success
                && string.Equals(match.Groups[2].Value, suffix, StringComparison.OrdinalIgnoreCase)
                && int.TryParse(match.Groups[1].Value, out index);
        }
    }
}
