    /*
     * Shared AutoMapper instance, built on first access from AutoMapperProfile. GetProfile returns
     * a new profile each time, so callers can add it to their own configuration.
     */
    using System;
using AutoMapper;
using MiveRel.MetricsStore.Performance.Client.Utils.Mapping;

namespace MiveRel.MetricsStore.Performance.Client.Utils;

/// <summary>
/// A simple wrapper around AutoMapper.
/// </summary>
public static class ModelsMapper
{
    private static readonly Lazy<IMapper> _mapper = new(CreateMapper);
    public static IMapper Instance => _mapper.Value;

    public static Profile GetProfile() => new AutoMapperProfile();

    private static IMapper CreateMapper()
    {
        var config = new MapperConfiguration(cnf => cnf.AddProfile(GetProfile()));
        // An invalid profile throws here on first access. The Lazy then rethrows that exception on
        // every later access.
        config.AssertConfigurationIsValid();

        return config.CreateMapper();
    }
}
