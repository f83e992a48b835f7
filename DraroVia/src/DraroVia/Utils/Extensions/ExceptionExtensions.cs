/*
 * Attaches a key/value pair to an exception's Data dictionary and returns the same exception typed
 * as T, so it can be used inside a throw expression; an existing key is overwritten.
 */
using System;

namespace DraroVia.Utils.Extensions
{
    public static class ExceptionExtensions
    {
        public static T WithData<T>(this T exception, string key, object value) where T : Exception
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("'key' cannot be null or empty.", nameof(key));
            }

            exception.Data[key] = value;
            return exception;
        }
    }
}
