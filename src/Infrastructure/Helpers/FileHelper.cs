/*
 * Path helpers.
 */
using System;
using System.IO;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// The name is a GUID as 32 hex digits without dashes, followed by the extension exactly as
        /// given, so the extension must include its dot.
        /// </summary>
        public static string GenerateUniqueFilePathByTemplate(string extension, string directory)
        {
            return Path.Combine(directory, Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// Rooted paths such as C:\a or \a count as not relative.
        /// </summary>
        public static bool IsPathRelative(string path)
        {
            return !Path.IsPathRooted(path);
        }
    }
}
