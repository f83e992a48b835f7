    /*
     * Adds one named value to an InfluxDB PointData by picking the PointData.Field overload that
     * matches the value's exact runtime type. A static table maps each supported type to a
     * delegate that unboxes the value and, for some types, widens it before calling Field. Null
     * values skip the table and are written as a null string field. Unsupported types throw
     * instead of being written.
     */
    using System;
using System.Collections.Generic;
using InfluxDB.Client.Writes;
using MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

namespace MiveRel.MetricsStore.Performance.Client.Utils;

internal static class Extensions
{
    /// <summary>
    /// Keyed by exact runtime type, so each lambda's unboxing cast always matches. A boxed int 5 is
    /// unboxed as int and widened to 5L. int, sbyte and short become long, and ushort becomes uint.
    /// A boxed enum reports its enum type rather than int, so it is not found here.
    /// </summary>
    private static readonly Dictionary<Type, Func<PointData, KeyValuePair<string, object>, PointData>> _addFieldMethods = new()
    {
        { typeof(int), (p, f) => p.Field(f.Key, (long)(int)f.Value) },
        { typeof(sbyte), (p, f) => p.Field(f.Key, (long)(sbyte)f.Value) },
        { typeof(short), (p, f) => p.Field(f.Key, (long)(short)f.Value) },
        { typeof(ushort), (p, f) => p.Field(f.Key, (uint)(ushort)f.Value) },
        { typeof(byte), (p, f) => p.Field(f.Key, (byte)f.Value) },
        { typeof(float), (p, f) => p.Field(f.Key, (float)f.Value) },
        { typeof(double), (p, f) => p.Field(f.Key, (double)f.Value) },
        { typeof(decimal), (p, f) => p.Field(f.Key, (decimal)f.Value) },
        { typeof(long), (p, f) => p.Field(f.Key, (long)f.Value) },
        { typeof(ulong), (p, f) => p.Field(f.Key, (ulong)f.Value) },
        { typeof(uint), (p, f) => p.Field(f.Key, (uint)f.Value) },
        { typeof(string), (p, f) => p.Field(f.Key, (string)f.Value) },
        { typeof(bool), (p, f) => p.Field(f.Key, (bool)f.Value) },
    };

    public static PointData AddFieldByType(this PointData pointData, KeyValuePair<string, object> field)
    {
        // Checking null first is needed because GetType on a null value would throw before the
        // table lookup.
        if (field.Value != null)
        {
            var fieldType = field.Value.GetType();
            if (!_addFieldMethods.ContainsKey(fieldType))
            {
                // The message carries both the type and the field name, so the failing metric
                // property can be found.
                throw new InvalidOperationException($"Failed to save metric to DB: unsupported field type! [fieldType: '{fieldType}', fieldName: '{field.Key}']");
            }

            return _addFieldMethods[fieldType](pointData, field);
        }

        return pointData.Field(field.Key, (string)null); // add empty field
    }
}
