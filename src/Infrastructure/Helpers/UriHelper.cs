/*
 * Returns the last path segment of a URI and throws on a null URI.
 */
using System;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class UriHelper
    {
        public static string GetFileName(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (uri.Segments.Length == 0)
            {
                throw new ArgumentException("Uri has no segments");
            }

            return uri.Segments[uri.Segments.Length - 1];
        }
    }
}
