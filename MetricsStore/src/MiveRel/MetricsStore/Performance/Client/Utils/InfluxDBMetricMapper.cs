    /*
     * Builds objects from Flux query records by reflection, for the InfluxDB client's
     * IDomainObjectMapper. For each property of the target type, a property named Tags or Fields
     * is filled by calling the generic ConvertToEntity again on the same record with the
     * property's type. A timestamp column becomes Unix seconds. Any other property takes the
     * record value whose column name matches case-insensitively, trying the name first and then
     * the name with a leading underscore. SetFieldValue converts each value to the property type.
     * Reflected generic methods are cached per type in a concurrent dictionary, and property and
     * attribute lookups go through AttributesCache.
     */
    using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using InfluxDB.Client;
using InfluxDB.Client.Api.Domain;
using InfluxDB.Client.Core;
using InfluxDB.Client.Core.Exceptions;
using InfluxDB.Client.Core.Flux.Domain;
using InfluxDB.Client.Core.Flux.Internal;
using InfluxDB.Client.Writes;
using Column = InfluxDB.Client.Core.Column;

namespace MiveRel.MetricsStore.Performance.Client.Utils;

internal sealed class InfluxDBMetricMapper : IDomainObjectMapper
{
    /// <summary>
    /// Matched by string equality, which is case-sensitive, so a property named "tags" is treated
    /// as an ordinary column.
    /// </summary>
    private readonly string[] ComplexPropertiesList = { "Tags", "Fields" };
    private readonly AttributesCache _attributesCache = new AttributesCache();
    /// <summary>
    /// Holds one closed ConvertToEntity&lt;T&gt; method per nested property type and may be shared
    /// across threads.
    /// </summary>
    private readonly ConcurrentDictionary<Type, System.Reflection.MethodInfo> _convertToEntityMethodCache
        = new ConcurrentDictionary<Type, System.Reflection.MethodInfo>();

    public T ConvertToEntity<T>(FluxRecord record)
    {
        return (T)ConvertToEntity(record, typeof(T));
    }

    /// <summary>
    /// Copmares Influx DB tag and field names case insensitively.
    /// </summary>
    public object ConvertToEntity(FluxRecord record, Type type)
    {
        // This runs outside the try block, so a null record fails with the argument error itself
        // rather than an InfluxException.
        Arguments.CheckNotNull(record, "Record is required");

        try
        {
            // The target type needs a parameterless constructor; if it lacks one, the failure is
            // wrapped at the catch below.
            object? poco = Activator.CreateInstance(type);
            // The record values are copied under a case-insensitive comparer, so a "host" column
            // fills a property mapped to "Host". Two columns that differ only in case make this
            // constructor throw.
            var tags = new Dictionary<string, object>(record.Values, StringComparer.InvariantCultureIgnoreCase);

            System.Reflection.PropertyInfo[] properties = _attributesCache.GetProperties(type);

            foreach (System.Reflection.PropertyInfo property in properties)
            {
                if (ComplexPropertiesList.Contains(property.Name))
                {
                    // The nested object is built from the same record's columns. For example, a
                    // Tags property of type X gets ConvertToEntity<X>(record).
                    var value = GetConvertToEntityMethod(property.PropertyType).Invoke(this, new object[] { record });
                    SetFieldValue(poco, property, value);
                }
                else
                {
                    Column? influxColumn = _attributesCache.GetAttribute(property);

                    if (influxColumn != null && influxColumn.IsTimestamp)
                    {
                        // Sub-second precision is dropped. The long is then converted to the
                        // property type by SetFieldValue, for example into an int through
                        // ChangeType.
                        var value = record.GetTime().Value.ToUnixTimeSeconds();
                        SetFieldValue(poco, property, value);
                    }
                    else
                    {
                        // Retrive a column name according attributes
                        string columnName = _attributesCache.GetColumnName(influxColumn, property);

                        // Select a matching column name
                        string? name = null;
                        // The exact name wins over the underscore form. A property "Value" with no
                        // "value" column matches "_value".
                        if (tags.ContainsKey(columnName))
                        {
                            name = columnName;
                        }
                        else if (tags.ContainsKey("_" + columnName))
                        {
                            name = "_" + columnName;
                        }

                        // Set filed/tag
                        if (!string.IsNullOrEmpty(name))
                        {
                            // A matched column holding null leaves the property at its default,
                            // because SetFieldValue ignores null values.
                            if (tags.TryGetValue(name, out object? objValue))
                                SetFieldValue(poco, property, objValue);
                        }
                    }
                }
            }

            return poco!;
        }
        catch (Exception e)
        {
            // Every failure is rewrapped, including InfluxExceptions already raised by
            // SetFieldValue.
            throw new InfluxException(e);
        }
    }

    public PointData ConvertToPointData<T>(T entity, WritePrecision precision)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Assigns a value to a property, converting it where the types differ.
    /// </summary>
    private static void SetFieldValue<T>(T poco, System.Reflection.PropertyInfo property, object value)
    {
        // Read-only properties and null values are skipped silently.
        if (property == null || value == null || !property.CanWrite)
        {
            return;
        }

        try
        {
            var propertyType = property.PropertyType;
            // The order matters: an exact type match is set as is, then DateTime and Instant get
            // dedicated conversions, then IConvertible values go through ChangeType.
            if (propertyType == value.GetType())
            {
                property.SetValue(poco, value);
            }
            else if (propertyType == typeof(DateTime))
            {
                property.SetValue(poco, ToDateTimeValue(value));
            }
            else if (propertyType == typeof(NodaTime.Instant))
            {
                property.SetValue(poco, ToInstantValue(value));
            }
            else if (value is IConvertible)
            {
                // Converts to the type inside a Nullable wrapper. A long 42 for an int? property
                // becomes ChangeType(42L, int), which is 42.
                var underlyingType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;

                property.SetValue(poco, Convert.ChangeType(value, underlyingType));
            }
            else
            {
                // An incompatible value here makes SetValue throw an ArgumentException, which this
                // catch does not handle. It is wrapped at the outer catch instead.
                property.SetValue(poco, value);
            }
        }
        catch (InvalidCastException e)
        {
            // Reports the record value's actual type as the expected one, so the model property
            // can be adjusted to match.
            throw new InfluxException($"Class '{poco.GetType().Name}' field '{property.Name}' was defined with a different field type and caused an exception. " +
                                      $"The correct type is '{value.GetType().Name}' (current field value: '{value}'). Exception: {e.Message}", e);
        }
    }

    /// <summary>
    /// Accepts a DateTime as is, turns an Instant into a UTC DateTime, and passes other
    /// IConvertible values, such as strings, to Convert.ChangeType using the current culture.
    /// </summary>
    private static DateTime ToDateTimeValue(object value)
    {
        if (value is DateTime time)
        {
            return time;
        }

        if (value is NodaTime.Instant instant)
        {
            return instant.InUtc().ToDateTimeUtc();
        }

        if (value is IConvertible)
        {
            return (DateTime)Convert.ChangeType(value, typeof(DateTime));
        }

        throw new InvalidCastException("Object value of type " + value.GetType().Name + " cannot be converted to DateTime");
    }

    /// <summary>
    /// NodaTime's FromDateTimeUtc accepts only DateTime values whose Kind is Utc.
    /// </summary>
    private static NodaTime.Instant ToInstantValue(object value)
    {
        if (value is NodaTime.Instant instant)
        {
            return instant;
        }
        else if (value is DateTime dateTime)
        {
            return NodaTime.Instant.FromDateTimeUtc(dateTime);
        }
        else
        {
            throw new InvalidCastException("Object value of type " + value.GetType().Name + " cannot be converted to Instant");
        }
    }

    /// <summary>
    /// Creates closed version of InfluxDBMetricMapper::ConvertToEntity method or
    /// takes if from cache and performs casting to method with concurrently cached type
    /// to avoid reflection overhead.
    /// </summary>
    private System.Reflection.MethodInfo GetConvertToEntityMethod(Type type)
    {
        // Fast path: after the first lookup for a type, no further reflection is done for it.
        if (_convertToEntityMethodCache.TryGetValue(type, out System.Reflection.MethodInfo? method))
        {
            return method;
        }

        // Create closed version of InfluxDBMetricMapper::ConvertToEntity
        method = typeof(InfluxDBMetricMapper)
            .GetMethod(nameof(ConvertToEntity), 1, new[] { typeof(FluxRecord) })
            .MakeGenericMethod(type); 

        // If two threads race here, both build the same method and the first one added is kept, so
        // the result is the same either way.
        _convertToEntityMethodCache.TryAdd(type, method);

        return method;
    }
}
