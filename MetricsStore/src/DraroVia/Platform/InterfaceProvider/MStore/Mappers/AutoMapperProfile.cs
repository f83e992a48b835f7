/*
 * Registers the AutoMapper conversions for Telegraf metrics: one to the internal DTO that copies
 * timestamp, tags and fields as they are, a property-by-property map from the metrics request to
 * the query DTO, and an open generic map that hands each typed DTO conversion to the
 * reflection-based converter.
 */
using AutoMapper;
using System.Collections.Generic;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;

namespace DraroVia.Platform.InterfaceProvider.MStore.Mappers
{
    public sealed class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateMap<TelegrafMetric, DtoMetricInternal>()
                .ConvertUsing((m, _) => new DtoMetricInternal
                {
                    TimeStamp = m.Timestamp,
                    Tags = m.Tags,
                    Fields = m.Fields
                });

            CreateMap<GetTelegrafMetricsRequest, DtoMetricsQuery>();


            // The open generic pair lets one registration cover every closed DtoMetricBase<TTags,
            // TFields>; AutoMapper closes TelegrafMetricToDtoMetricConverter with the same two
            // type arguments.
            CreateMap(typeof(TelegrafMetric), typeof(DtoMetricBase<,>))
                .ConvertUsing(typeof(TelegrafMetricToDtoMetricConverter<,>));
        }
    }
}
