/*
 * Lazily casts each item of a host interface list to T; a null list gives an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using DXP;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> AsEnumerable<T>(IInterfaceList list)
        {
            return Enumerable.Range(0, list?.GetCount() ?? 0).Select(i => (T)list.Get(i));
        }
    }
}
