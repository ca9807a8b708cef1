/*
 * Small extension methods for dictionaries, sequences, collections and the host's model-choice
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using ComponentLib;

namespace SingleComponentEditor.Infrastructure.Helpers
{
    public static class CollectionExtensions
    {
        public static void AddIfNotExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
            }
        }

        /// <summary>
        /// Returns the stored value, or adds a new default-constructed value under the key and
        /// returns it.
        /// </summary>
        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = new TValue();
                dictionary.Add(key, value);
            }

            return value;
        }

        /// <summary>
        /// Lazily yields consecutive lists of chunkSize items, with a shorter last one; for example
        /// 5 items by 2 gives [a,b], [c,d], [e]. An empty source yields nothing. With chunkSize 0
        /// the count check never matches, so all items come out as one list. A negative size makes
        /// the List constructor throw on first enumeration.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> ToChunks<T>(this IEnumerable<T> source, int chunkSize)
        {
            var chunk = new List<T>(chunkSize);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == chunkSize)
                {
                    yield return chunk;
                    chunk = new List<T>(chunkSize);
                }
            }

            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }

        /// <summary>
        /// Any reads the first element, so a sequence that can be enumerated only once loses that
        /// element.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static IEnumerable<IModelChoice> AsEnumerable(this IModelChoiceList list)
        {
            // Reads items by index from 0, comparing against Count on every step, and yields them
            // only as the caller enumerates.
            for (var i = 0; i < list.Count(); i++)
            {
                yield return list.Get(i);
            }
        }
    }
}
