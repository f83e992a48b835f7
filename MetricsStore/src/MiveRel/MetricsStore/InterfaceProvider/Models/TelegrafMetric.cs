using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using DraroVia.Common.Data.Model;

namespace MiveRel.MetricsStore.InterfaceProvider.Models
{
    [DebuggerDisplay("({Type},{Plugin},{DateTime})")]
    public sealed class TelegrafMetric : ModelBase
    {
        private const string TypeIsInvalidErrorMessage = "The field name is invalid. Valid values are 'log' or 'metric'.";

        [Required]
        [MinLength(2)]
        [DataMember(Name = MetricKeys.TagsMap)]
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

        [Required]
        [MinLength(1)]
        [DataMember(Name = MetricKeys.FieldsMap)]
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();

        [Range(0, long.MaxValue)]
        [DataMember(Name = MetricKeys.Timestamp)]
        public long Timestamp { get; set; }

        /// <summary>
        /// This property is serialized under "name", not "type". EnumDataType rejects values
        /// outside TelegrafMetricType.
        /// </summary>
        [DataMember(Name = MetricKeys.Name)]
        [EnumDataType(typeof(TelegrafMetricType), ErrorMessage = TypeIsInvalidErrorMessage)]
        public TelegrafMetricType Type { get; set; }

        /// <summary>
        /// Timestamp is read as Unix seconds: 60 gives one minute past the epoch.
        /// FromUnixTimeSeconds throws beyond its supported range, which the Range check allows.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public DateTimeOffset DateTime => DateTimeOffset.FromUnixTimeSeconds(Timestamp);

        [JsonIgnore]
        [IgnoreDataMember]
        public PluginType Plugin => PluginTypeExtensions.GetPluginType(PluginName);

        [JsonIgnore]
        [IgnoreDataMember]
        public string PluginName
        {
            // Direct indexing throws KeyNotFoundException without the tag name when plugin_name is
            // missing.
            get => Tags[MetricKeys.Tags.PluginName];
            set
            {
                // The name is validated before it is stored, so this setter never writes an
                // unknown plugin name. Tags from deserialization bypass this check.
                var plugin = PluginTypeExtensions.GetPluginType(value);
                if (plugin == PluginType.Unknown)
                    throw new ArgumentException("Unknown plugin type.", nameof(value));

                Tags[MetricKeys.Tags.PluginName] = value;
            }
        }

        /// <summary>
        /// GetTag throws KeyNotFoundException naming "host" when the tag is absent.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        public string HostName => GetTag(MetricKeys.Tags.Host);


        /// <summary>
        /// Checks if the specified tag exists.
        /// </summary>
        /// <param name="name">Tag name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TagExists(string name)
        {
            return Tags.ContainsKey(name);
        }

        /// <summary>
        /// Gets specified tag.
        /// </summary>
        /// <param name="name">Tag name.</param>
        public string GetTag(string name)
        {
            if (Tags.TryGetValue(name, out string value))
                return value;

            // ThrowNotFound always throws. The return below only satisfies the compiler.
            ThrowNotFound(name, true);

            return null;
        }

        /// <summary>
        /// Gets the specified tag or default value if it is not exists.
        /// </summary>
        /// <param name="name">Tag name.</param>
        /// <param name="defaultValue">Default tag value.</param>
        public string GetTagOrDefault(string name, string defaultValue = null)
        {
            if (!TryGetTag(name, out string value))
                return defaultValue;

            return value;
        }

        /// <summary>
        /// Tries to get specified tag.
        /// </summary>
        /// <param name="name">Tag name.</param>
        /// <param name="value">Out. Tag value.</param>
        public bool TryGetTag(string name, out string value)
        {
            if (Tags.TryGetValue(name, out string v))
            {
                value = v;

                return true;
            }

            value = null;

            return false;
        }

        /// <summary>
        /// Removes specified tag.
        /// </summary>
        /// <param name="name">Tag name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RemoveTag(string name)
        {
            return Tags.Remove(name);
        }

        /// <summary>
        /// Checks if the specified field exists.
        /// </summary>
        /// <param name="name">Field name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool FieldExists(string name)
        {
            return Fields.ContainsKey(name);
        }

        /// <summary>
        /// Gets the specified field.
        /// </summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="name">Field name.</param>
        public T GetField<T>(string name)
        {
            if (Fields.TryGetValue(name, out object value))
            {
                // An exact type match avoids conversion, e.g. a boxed long requested as long.
                if (value is T v)
                    return v;

                // Newtonsoft stores JSON integers as long and decimals as double, so asking for
                // double on an integer field converts here.
                if (value is IConvertible convertible)
                {
                    try
                    {
                        // A null format provider makes string conversions follow the current
                        // culture.
                        return (T)convertible.ToType(typeof(T), null);
                    }
                    catch (Exception ex)
                    {
                        // Conversion failures such as overflow or a bad number format are rethrown
                        // as InvalidCastException, with the original exception as inner.
                        ThrowInvalidType(name, false, typeof(T), value?.GetType(), ex);
                    }
                }

                // A null stored value matches neither check above, so it throws here even for
                // reference types.
                ThrowInvalidType(name, false, typeof(T), value?.GetType());
            }

            // Reached only when the field is absent.
            ThrowNotFound(name, false);

            return default(T);
        }

        /// <summary>
        /// Gets the specified field or default value if it not exists.
        /// Throws on field type mismatch.
        /// </summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="name">Field name.</param>
        /// <param name="defaultValue">Default field value.</param>
        public T GetFieldOrDefault<T>(string name, T defaultValue = default)
        {
            // Returns defaultValue both when the field is missing and when it cannot be converted,
            // because TryGetField swallows conversion errors.
            if (!TryGetField(name, out T value))
                return defaultValue;

            return value;
        }

        /// <summary>
        /// Gets the specified field. Throws on field type mismatch.
        /// </summary>
        /// <param name="name">Field name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double GetDoubleField(string name) => GetField<double>(name);

        /// <summary>
        /// Gets the specified field. Throws on field type mismatch.
        /// </summary>
        /// <param name="name">Field name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public long GetInt64Field(string name) => GetField<long>(name);

        /// <summary>
        /// Gets the specified field. Throws on field type mismatch.
        /// </summary>
        /// <param name="name">Field name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetStringField(string name) => GetField<string>(name);

        /// <summary>
        /// Tries to get the specified field. Throws on field type mismatch.
        /// </summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="name">Field name.</param>
        /// <param name="value">Out. Field value.</param>
        public bool TryGetField<T>(string name, out T value)
        {
            if (Fields.TryGetValue(name, out object v))
            {
                // Checks are made in the same order as in GetField, so both methods agree on which
                // values convert.
                if (v is T r)
                {
                    value = r;
                    return true;
                }

                if (v is IConvertible convertible)
                {
                    try
                    {
                        value = (T)convertible.ToType(typeof(T), null);
                        return true;
                    }
                    catch
                    {
                        // Prevent exception passing from the plugin code.
                    }
                }
            }

            // A stored null, an unconvertible value and a missing key all end here with false.
            value = default(T);
            return false;
        }

        /// <summary>
        /// Remove the specified field.
        /// </summary>
        /// <param name="name">Field name.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RemoveField(string name)
        {
            return Fields.Remove(name);
        }

        /// <summary>
        /// Clone this tag instance.
        /// The current method is a shallow copy operation.
        /// </summary>
        /// <param name="deepCloneTags">Create copy of tags map. By default tags directory does share between clones.</param>
        public TelegrafMetric Clone(bool deepCloneTags = false)
        {
            // MemberwiseClone copies Timestamp and Type by value, but Fields and Tags still point
            // at this instance's dictionaries.
            var t = (TelegrafMetric)MemberwiseClone();

            // The clone gets its own Fields map so adding or removing fields does not affect the
            // original. The field values themselves are still shared.
            t.Fields = new Dictionary<string, object>(Fields);

            // Without a deep copy, the PluginName setter or RemoveTag on the clone also changes
            // this instance's tags.
            if (deepCloneTags)
                t.Tags = new Dictionary<string, string>(Tags);

            return t;
        }

        private static void ThrowNotFound(string name, bool isTag)
        {
            string it = isTag ? "tag" : "field";

            throw new KeyNotFoundException($"The requested {it} '{name}' not found.");
        }

        private static void ThrowInvalidType(string name, bool isTag, Type expected, Type actual, Exception innerException = null)
        {
            string it = isTag ? "tag" : "field";

            throw new InvalidCastException($"The requested {it} '{name}' has different type than expected. " +
                                           $"Expected: '{expected}'. Actual: '{actual}'.",
                                           innerException);
        }
    }
}
