/*
 * Turns an exception into log-friendly JSON. WriteJson converts it to a JObject, cleans that in
 * place, then writes it with the caller's serializer. Cleaning drops RemoteStackIndex and null or
 * empty properties. It also splits multi-line messages and stack traces into arrays of trimmed
 * lines. This is done for the top object, each object down its InnerException chain and, for an
 * AggregateException, each InnerExceptions entry. If any step throws, a small object built
 * directly from the exception's members is written instead.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace DraroVia.Common.Log.Internal
{
    /// <summary>
    /// The debugger steps over these members.
    /// </summary>
    [DebuggerStepThrough]
    internal sealed class ExceptionConverter : JsonConverter<Exception>
    {
        private static readonly string[] s_separator = { "\n", "\r\n" };
        /// <summary>
        /// Detects multi-line values; a lone \r counts here, though only \n and \r\n act as split
        /// separators.
        /// </summary>
        private static readonly char[] s_newLineChars = { '\n', '\r' };
        private static readonly StringEnumConverter s_stringEnumConverter = new StringEnumConverter();
        private static readonly DtoContractResolver s_dtoContractResolver = new DtoContractResolver();

        private const string MessageKey = "Message";
        private const string StackTraceKey = "StackTrace";
        private const string StackTraceStringKey = "StackTraceString";
        private const string RemoteStackTraceStringKey = "RemoteStackTraceString";
        private const string RemoteStackIndexKey = "RemoteStackIndex";
        private const string ExceptionMethodKey = "ExceptionMethod";
        private const string InnerExceptionKey = "InnerException";
        private const string InnerExceptionsKey = "InnerExceptions";

        /// <summary>
        /// Json.NET does not use this converter for reading.
        /// </summary>
        public override bool CanRead => false;

        public override Exception ReadJson(JsonReader reader, Type objectType, Exception existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, Exception value, JsonSerializer serializer)
        {
            try
            {
                JObject exc = ToJObject(value);
                HandleException(exc);
                // HandleInnerException follows only the single InnerException chain, so
                // InnerExceptions entries are cleaned here; a non-object entry makes the cast
                // throw and the fallback is written.
                if (value is AggregateException &&
                    exc[InnerExceptionsKey] is JArray innerExceptions)
                {
                    foreach (JToken item in innerExceptions)
                    {
                        var innerExc = (JObject)item;
                        HandleException(innerExc);
                    }
                }

                // Written through the caller's serializer, so its settings and other converters
                // apply to the cleaned object.
                serializer.Serialize(writer, exc);
            }
            catch
            {
                // Writes type name, message, stack trace, HResult and source only.
                serializer.Serialize(writer, SimplifyException(value));
            }
        }

        /// <summary>
        /// Uses string enum names, omits nulls and applies the shared contract resolver; if that
        /// throws, retries with Json.NET's default settings.
        /// </summary>
        private static JObject ToJObject(Exception exc)
        {
            try
            {
                var serializer = new JsonSerializer();
                serializer.Converters.Add(s_stringEnumConverter);
                serializer.NullValueHandling = NullValueHandling.Ignore;
                serializer.ContractResolver = s_dtoContractResolver;
                return JObject.FromObject(exc, serializer);
            }
            catch
            {
                return JObject.FromObject(exc);
            }
        }

        private static void HandleException(JObject exc)
        {
            // Do not include remote stack index.
            exc.Remove(RemoteStackIndexKey);

            // Exclude null properties from the collection.
            RemoveNullProperties(exc);

            // Extract string[] from stack traces and exceptions' messages.
            HandleMultiLineProperties(exc);

            // Process the inner exception if any.
            HandleInnerException(exc);
        }

        private static void HandleInnerException(JObject exc)
        {
            // Each pass cleans one nested object, then reads that object's own InnerException. A
            // null one was already removed by RemoveNullProperties, so the indexer returns null
            // and the loop ends.
            JToken innerException = exc[InnerExceptionKey];
            while (innerException != null && innerException.Type == JTokenType.Object)
            {
                var obj = (JObject)innerException;

                // Do not include remote stack index.
                obj.Remove(RemoteStackIndexKey);

                // Exclude null and empty properties from the collection.
                RemoveNullProperties(obj);

                // Extract string[] from stack traces and exceptions' messages.
                HandleMultiLineProperties(obj);

                innerException = innerException[InnerExceptionKey];
            }
        }

        private static void HandleMultiLineProperties(JObject obj)
        {
            ConvertMultiLineStringToArray(obj.Property(MessageKey));
            ConvertMultiLineStringToArray(obj.Property(ExceptionMethodKey));
            // StackTrace is used only when StackTraceString is absent.
            ConvertMultiLineStringToArray(obj.Property(StackTraceStringKey) ?? obj.Property(StackTraceKey));
            ConvertMultiLineStringToArray(obj.Property(RemoteStackTraceStringKey));
        }

        /// <summary>
        /// Example: " Oops " becomes "Oops"; "at A\r\n  at B" becomes ["at A", "at B"]; "Oops\n"
        /// splits to one line, shorter than the input, so it becomes the string "Oops".
        /// </summary>
        private static void ConvertMultiLineStringToArray(JProperty property)
        {
            if (property == null || property.Value.Type != JTokenType.String)
                return;

            string str = property.Value.ToString();
            if (str.IndexOfAny(s_newLineChars) == -1)
            {
                // Single line value: only trim surrounding spaces.
                string trimmed = str.Trim();
                // Replaces the value only when trimming removed characters.
                if (trimmed.Length != str.Length)
                {
                    property.Value = new JValue(trimmed);
                }

                return;
            }

            // Split a single multiline string property value to a collection, trim any spaces on lines.
            string[] array = str.Split(s_separator, StringSplitOptions.RemoveEmptyEntries)
                                .Select(i => i.Trim())
                                .ToArray();

            // A value made only of line breaks splits to nothing and is left unchanged.
            if (array.Length > 1)
            {
                property.Value = new JArray(array);
            }
            else if (array.Length == 1 && array[0].Length != str.Length)
            {
                property.Value = new JValue(array[0]);
            }
        }

        /// <summary>
        /// Names are collected first because removing properties while enumerating Properties()
        /// would change the collection being enumerated.
        /// </summary>
        private static void RemoveNullProperties(JObject obj)
        {
            var nullProperties = obj.Properties().Where(IsNullProperty).Select(i => i.Name).ToList();
            nullProperties.ForEach(i => obj.Remove(i));
        }

        /// <summary>
        /// Empty arrays and objects count as null too, so {} and [] values are dropped.
        /// </summary>
        private static bool IsNullProperty(JProperty property)
        {
            switch (property.Value.Type)
            {
                case JTokenType.Null:
                case JTokenType.None:
                case JTokenType.Undefined:
                    return true;
                case JTokenType.Array:
                case JTokenType.Object:
                    return !property.Value.HasValues;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only InnerException is nested, recursively; InnerExceptions of an AggregateException are
        /// left out.
        /// </summary>
        private static object SimplifyException(Exception exc)
        {
            if (exc == null)
            {
                return null;
            }

            if (exc.InnerException == null)
            {
                return new
                {
                    Type = exc.GetType().Name,
                    exc.Message,
                    exc.StackTrace,
                    exc.HResult,
                    exc.Source
                };
            }

            return new
            {
                Type = exc.GetType().Name,
                exc.Message,
                InnerException = SimplifyException(exc.InnerException),
                exc.StackTrace,
                exc.HResult,
                exc.Source
            };
        }
    }
}
