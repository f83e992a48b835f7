    /*
     * Registers open-generic AutoMapper maps both ways between DtoMetricBase<,> and MetricsInfo.
     * Each map is handled wholly by a custom converter that is closed over the DTO's tag and field
     * types.
     */
    using AutoMapper;
using MiveRel.MetricsStore.Performance.Client.DTO;
using MiveRel.MetricsStore.Performance.Client.DTO.Rest;

namespace MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

internal sealed class AutoMapperProfile : Profile
{
    public AutoMapperProfile()
    {
        CreateMap(typeof(DtoMetricBase<,>), typeof(MetricsInfo))
            .ConvertUsing(typeof(DtoMetricToMetricsInfoConverter<,>));

        CreateMap(typeof(MetricsInfo), typeof(DtoMetricBase<,>))
            .ConvertUsing(typeof(MetricsInfoToDtoMetricConverter<,>));
    }
}
