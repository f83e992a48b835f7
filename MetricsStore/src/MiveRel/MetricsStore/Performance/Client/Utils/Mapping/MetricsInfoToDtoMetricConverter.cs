/*
 * Turns a MetricsInfo back into a typed DTO. The concrete DTO class is the first subclass of
 * DtoMetricBase<TTags, TFields> found in that type's assembly, looked up once per closed generic
 * and created with Activator. Tags are mapped from a TagsWrapper over the string dictionary,
 * Fields from source.Fields, and PluginName is then overwritten with ResourceGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;

namespace MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

internal sealed class MetricsInfoToDtoMetricConverter<TTags, TFields> : ITypeConverter<MetricsInfo, DtoMetricBase<TTags, TFields>>
    where TTags : DtoMetricTags
    where TFields : DtoMetricFields
{
    /// <summary>
    /// Because the lookup sits inside a Lazy, a missing subclass is reported on the first Convert
    /// call. With default Lazy settings, that same exception is rethrown on every later call.
    /// </summary>
    private static readonly Lazy<Type> s_dtoType = new Lazy<Type>(GetDtoType);

    public DtoMetricBase<TTags, TFields> Convert(MetricsInfo source, DtoMetricBase<TTags, TFields> destination,
        ResolutionContext context)
    {
        if (source == null)
        {
            return null;
        }

        destination ??= (DtoMetricBase<TTags, TFields>)Activator.CreateInstance(s_dtoType.Value);
        destination.Timestamp = source.Timestamp;
        // A missing tags dictionary is swapped for an empty one, so a Tags object is still created
        // and the next line can assign to it.
        destination.Tags = context.Mapper.Map<TTags>(new TagsWrapper(source.Tags ?? new Dictionary<string, string>()));
        // Assigned after mapping, so ResourceGroup wins over any PluginName key in the tags.
        destination.Tags.PluginName = source.ResourceGroup;
        destination.Fields = context.Mapper.Map<TFields>(source.Fields);

        return destination;
    }

    private static Type GetDtoType()
    {
        var baseType = typeof(DtoMetricBase<TTags, TFields>);
        // FirstOrDefault follows DefinedTypes order and counts indirect and abstract subclasses
        // too. With several subclasses, only the first one found is used.
        Type derivedType = baseType.Assembly.DefinedTypes.FirstOrDefault(i => i.IsSubclassOf(baseType));

        if (derivedType == null)
        {
            throw new InvalidOperationException("A type that implements '" + baseType.FullName + "' not found.");
        }

        return derivedType;
    }
}
