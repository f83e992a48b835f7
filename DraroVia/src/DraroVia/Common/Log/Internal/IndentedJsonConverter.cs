/*
 * Serializes objects as JSON into a StringBuilder for NLog, through a single shared instance.
 * Before serializing, a value may be replaced by a transformer registered for its exact runtime
 * type. Exceptions are then forced to indented output and handled by ExceptionConverter. The
 * transformer dictionary is never changed once published: each registration copies it under a
 * lock, adds entries and swaps the reference. SerializeObject therefore reads a consistent
 * snapshot without locking. Serialization errors go to NLog's internal logger rather than being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NLog;
using NLog.Common;

namespace DraroVia.Common.Log.Internal
{
    [DebuggerStepThrough]
    internal sealed class IndentedJsonConverter : IJsonConverter
    {
        private static readonly DtoContractResolver s_dtoContractResolver = new DtoContractResolver();

        /// <summary>
        /// ErrorHandler marks member errors handled, so a failing member is skipped and the rest of
        /// the object still serializes.
        /// </summary>
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            Converters = new JsonConverter[] { new ExceptionConverter(), new StringEnumConverter(), new IPAddressConverter() },
            Error = ErrorHandler,
            ContractResolver = s_dtoContractResolver
        };

        private static Dictionary<Type, Func<object, object>> s_objTransformers = new Dictionary<Type, Func<object, object>>();

        public static IndentedJsonConverter Default { get; } = new IndentedJsonConverter();

        private IndentedJsonConverter() { }

        public bool SerializeObject(object value, StringBuilder builder)
        {
            return SerializeObject(value, builder, null);
        }

        /// <summary>
        /// Returns false only when serialization throws; a null formatting means indented, and null
        /// input writes the literal null.
        /// </summary>
        public bool SerializeObject(object value, StringBuilder builder, Formatting? formatting)
        {
            if (value == null)
            {
                builder.Append("null");
                return true;
            }

            try
            {
                Dictionary<Type, Func<object, object>> transformers = s_objTransformers;
                // Lookup uses GetType(), so a transformer for a base type or interface is not
                // applied to derived types.
                if (transformers.Count > 0 &&
                    transformers.TryGetValue(value.GetType(), out Func<object, object> transformer))
                {
                    value = transformer.Invoke(value);
                }

                // Checked after transformation, so a transformer that returns an exception also
                // gets this layout.
                if (value is Exception)
                {
                    // Only the first line of the exception JSON gets this prefix; later lines
                    // carry Json.NET's own indentation.
                    builder.Append(LogConstants.IndentTab);
                    formatting = Formatting.Indented;
                }

                string str = JsonConvert.SerializeObject(value, formatting ?? Formatting.Indented, s_settings);
                builder.Append(str);

                return true;
            }
            catch (Exception exc)
            {
                InternalLogger.Error(exc, "Failed to serialize object to JSON.");
                return false;
            }
        }

        /// <summary>
        /// A later registration for the same type replaces the earlier one.
        /// </summary>
        public void RegisterObjectTransformation<T>(Func<T, object> transformer)
        {
            if (transformer == null)
            {
                throw new ArgumentNullException(nameof(transformer));
            }

            // The lock only serializes writers; s_settings serves as the lock object.
            lock (s_settings)
            {
                // Create a new registry for transformers.
                var transformers = new Dictionary<Type, Func<object, object>>(s_objTransformers.Count + 1);

                // Copy all registered transformers.
                foreach (var item in s_objTransformers)
                {
                    transformers[item.Key] = item.Value;
                }

                // Register new object transformer.
                transformers[typeof(T)] = t => transformer((T)t);

                // Activate new registry of transformers.
                s_objTransformers = transformers;
            }
        }

        /// <summary>
        /// Profile entries overwrite existing transformers for the same type.
        /// </summary>
        public void RegisterObjectTransformation(ObjectTransformationProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            if (profile.HasTransformers == false)
            {
                // Nothing to do if there are no registered transformers in profile.
                return;
            }

            lock (s_settings)
            {
                // Create a new registry for transformers.
                var transformers = new Dictionary<Type, Func<object, object>>(s_objTransformers.Count + profile.TransformersCount);

                // Copy all registered transformers.
                foreach (var item in s_objTransformers)
                {
                    transformers[item.Key] = item.Value;
                }

                // Copy any registered transformer in the profile.
                foreach (var item in profile)
                {
                    transformers[item.Key] = item.Value;
                }

                // Activate new registry of transformers.
                s_objTransformers = transformers;
            }
        }

        /// <summary>
        /// Logs the JSON path, member and object that failed, then marks the error handled so
        /// Json.NET carries on instead of throwing.
        /// </summary>
        private static void ErrorHandler(object sender, ErrorEventArgs e)
        {
            ErrorContext errorContext = e.ErrorContext;

            var sb = new StringBuilder(256);
            sb.Append("IndentedJsonConverter failed to serialize object. [");
            sb.Append($"Path: '{errorContext.Path}', ");
            sb.Append($"Member: '{errorContext.Member}', ");
            sb.Append($"Object: '{errorContext.OriginalObject}']");

            InternalLogger.Error(e.ErrorContext.Error, sb.ToString());

            errorContext.Handled = true;
        }
    }
}
