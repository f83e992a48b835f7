/*
 * Provides small null-tolerant helpers for generic sequences and for non-generic dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Utils.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            // Any stops after the first element, so at most one item is enumerated.
            return enumerable == null || !enumerable.Any();
        }

        public static bool TryGetValue<TResult>(this IDictionary dictionary, object key, out TResult result)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (dictionary.Contains(key))
            {
                // Contains does not check the value's type, so a stored value of another type
                // throws InvalidCastException rather than returning false.
                result = (TResult)dictionary[key];
                return true;
            }

            result = default(TResult);
            return false;
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            // A null source becomes a shared empty array, so callers can iterate without a null
            // check.
            return source ?? Array.Empty<T>();
        }
    }
}
