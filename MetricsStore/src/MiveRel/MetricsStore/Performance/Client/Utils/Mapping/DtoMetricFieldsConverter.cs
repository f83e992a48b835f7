    /*
     * Flattens a fields object into a dictionary keyed by public property name, holding each
     * property's raw value. The property list is reflected once per closed TFields and shared by
     * all instances. A null source gives null. A given destination is reused: keys with the same
     * name are overwritten and other keys are kept.
     */
    using System;
using System.Collections.Generic;
using System.Reflection;
using AutoMapper;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

internal sealed class DtoMetricFieldsConverter<TFields> : ITypeConverter<TFields, Dictionary<string, object>>
{
    private static readonly Lazy<PropertyInfo[]> s_props = new(typeof(TFields).GetProperties);

    public Dictionary<string, object> Convert(TFields source, Dictionary<string, object> destination, ResolutionContext context)
    {
        if (source == null)
        {
            return null;
        }

        PropertyInfo[] props = s_props.Value;

        // Sized to the property count, so filling it never forces the dictionary to grow.
        destination ??= new Dictionary<string, object>(props.Length);

        foreach (var prop in props)
        {
            destination[prop.Name] = prop.GetValue(source);
        }

        return destination;
    }
}
