/*
 * Turns a typed metric DTO into a MetricsInfo. It copies the timestamp, uses the tags' PluginName
 * as ResourceGroup, and flattens Tags and Fields into dictionaries with the two converters above.
 * Those converters are called directly rather than through the mapper and are created only on
 * first use.
 */
using System;
using AutoMapper;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;

namespace MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

internal sealed class DtoMetricToMetricsInfoConverter<TTags, TFields> : ITypeConverter<DtoMetricBase<TTags, TFields>, MetricsInfo>
    where TTags : DtoMetricTags
    where TFields : DtoMetricFields
{
    private readonly Lazy<DtoMetricTagsConverter<TTags>> _tagsConverter = new();
    private readonly Lazy<DtoMetricFieldsConverter<TFields>> _fieldsConverter = new();

    public MetricsInfo Convert(DtoMetricBase<TTags, TFields> source, MetricsInfo destination, ResolutionContext context)
    {
        if (source == null)
        {
            return null;
        }

        destination ??= new MetricsInfo();
        // If Tags is null, both ResourceGroup and the Tags dictionary end up null.
        destination.ResourceGroup = source.Tags?.PluginName;
        destination.Timestamp = source.Timestamp;
        // Passing destination null always builds new dictionaries, replacing any dictionaries the
        // given destination already had.
        destination.Tags = _tagsConverter.Value.Convert(source.Tags, destination: null, context: context);
        destination.Fields = _fieldsConverter.Value.Convert(source.Fields, destination: null, context: context);

        return destination;
    }
}
