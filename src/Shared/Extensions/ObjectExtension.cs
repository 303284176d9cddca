/*
 * Reflection and collection helpers: turn an object's properties into a dictionary, build a
 * dictionary that tolerates repeated keys, and flatten an exception chain into one line of
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Extensions
{
    public static class ObjectExtension
    {
        /// <summary>The object's public instance properties by name.</summary>
        public static IDictionary<string, object> ToDictionary(this object source)
        {
            // Indexers are filtered out because GetValue with no index arguments would throw on
            // them.
            return source.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToDictionary(p => p.Name, p => p.GetValue(source));
        }

        /// <summary>Like ToDictionary, but a key that repeats keeps its first value.</summary>
        public static Dictionary<TKey, TValue> ToDictionaryEx<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            // Example: items keyed "a", "b", "a" with values 1, 2, 3 give {a:1, b:2}.
            // valueSelector is never called for the repeat, and Enumerable.ToDictionary would have
            // thrown.
            var result = new Dictionary<TKey, TValue>();
            foreach (var item in source)
            {
                var key = keySelector(item);
                if (!result.ContainsKey(key))
                {
                    result.Add(key, valueSelector(item));
                }
            }
            return result;
        }

        /// <summary>The messages of the exception and its inner exceptions.</summary>
        public static string GetExceptionMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }
            // Example: an outer "Save failed" around an inner "Timeout" gives "Save failed -->
            // Timeout". A null exception gives an empty string.
            return string.Join(" --> ", messages);
        }
    }
}
