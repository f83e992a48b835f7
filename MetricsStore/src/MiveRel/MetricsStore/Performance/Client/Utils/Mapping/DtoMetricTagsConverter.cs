/*
 * Flattens a tags object into a string dictionary keyed by public property name. Each value is
 * passed through ToString, so an int 3 becomes "3", while a null property stays null. The
 * properties are reflected once per closed TTags. A null source gives null, and an existing
 * destination is filled in place.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AutoMapper;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

internal sealed class DtoMetricTagsConverter<TTags> : ITypeConverter<TTags, Dictionary<string, string>>
    where TTags : DtoMetricTags
{
    private static readonly Lazy<PropertyInfo[]> s_props = new(typeof(TTags).GetProperties);

    public Dictionary<string, string> Convert(TTags source, Dictionary<string, string> destination, ResolutionContext context)
    {
        if (source == null)
        {
            return null;
        }

        PropertyInfo[] props = s_props.Value;

        destination ??= new Dictionary<string, string>(props.Length);

        foreach (var prop in props)
        {
            // The null-conditional operator keeps a null property from throwing during ToString.
            destination[prop.Name] = prop.GetValue(source)?.ToString();
        }

        return destination;
    }
}
