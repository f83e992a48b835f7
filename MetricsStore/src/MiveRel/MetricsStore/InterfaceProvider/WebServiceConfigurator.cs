/*
 * ASP.NET Core startup class for the Metrics Store REST host. It takes the platform and settings
 * from the SharedDataProvider filled in earlier by the interface provider. It adds request-id
 * middleware ahead of the base pipeline and registers the data services, the AutoMapper profiles,
 * the metric processors, the resampling services, the performance client and the instant metrics
 * store. At the end of service registration, RootServiceLoader is given a provider built from
 * those registrations.
 */
using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using AutoMapper;

using DraroVia.Common;
using DraroVia.Common.Authentication;
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.InterfaceProvider.Rest;
using DraroVia.Common.InterfaceProvider.Rest.Components;
using DraroVia.Common.InterfaceProvider.Rest.Configuration;
using DraroVia.Common.InterfaceProvider.Rest.Extensions;
using DraroVia.Utils;
using DraroVia.Utils.Linux.IO;

using MetricsStore.Utils.Configuration;

using MiveRel.MetricsStore.InterfaceProvider.DataServices;
using MiveRel.MetricsStore.InterfaceProvider.DataServices.Distributed;
using MiveRel.MetricsStore.InterfaceProvider.Middlewares;
using MiveRel.MetricsStore.InterfaceProvider.Services;
using MiveRel.MetricsStore.InterfaceProvider.Services.Processors;
using DraroVia.Platform.InterfaceProvider.MStore.Mappers;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling;
using MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options;
using MiveRel.MetricsStore.InterfaceProvider.Utils;
using MiveRel.MetricsStore.Performance.Client.DependencyInjection;
using MiveRel.MetricsStore.Performance.Client.Utils;
using DraroVia.Utils.Linux;

namespace MiveRel.MetricsStore.InterfaceProvider
{
    internal sealed class WebServiceConfigurator : WebServiceStarter
    {
        public WebServiceConfigurator(IConfiguration configuration)
            : base(configuration)
        {
            // Both values are null if LoadSettings has not run before this class is built.
            _platform = Singleton<SharedDataProvider>.Instance.Platform;
            _settings = Singleton<SharedDataProvider>.Instance.Settings;
        }

        public override void Configure(IApplicationBuilder app, IWebHostEnvironment env, IServiceProvider service)
        {
            // Added before the base pipeline so that every middleware the base adds runs after it.
            app.UseHttpRequestIdMiddleware();

            base.Configure(app, env, service);
        }

        protected override void ConfigureDataServices(IServiceCollection services)
        {
            services
                .RegisterDataService<IMetricService, MetricService>()
                .RegisterDataService<IServiceHostService, ServiceHostService>();
        }

        protected override void ConfigureComponents(IServiceCollection services)
        {
            services.RegisterComponent<PlatformComponentAdapter>();
        }

        protected override void ConfigureModelMappers(ComponentsModelMapper mapper, IServiceCollection services)
        {
            mapper
                .BindAllModelMappers()
                .BindAutoMappers(new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<AutoMapperProfile>();
                    cfg.AddProfile(ModelsMapper.GetProfile());
                }));
        }

        protected override void ConfigureAspServices(IServiceCollection services)
        {
            base.ConfigureAspServices(services);

            services.AddSingleton<IDiskInfoProvider, DiskInfoProvider>();

            // Several registrations under one interface resolve as IEnumerable<IMetricProcessor>
            // in this order. Asking for a single IMetricProcessor returns the last one registered.
            services.AddSingleton<IMetricProcessor, CleanerMetricProcessor>();
            services.AddSingleton<IMetricProcessor, DiskIOMetricProcessor>();
            services.AddSingleton<IMetricProcessor, SmartMetricProcessor>();
            services.AddSingleton<IMetricProcessor, MdstatMetricProcessor>();
            services.AddSingleton<IMetricProcessor, DataTypeMetricProcessor>();
            services.AddSingleton<IMetricProcessorManager, MetricProcessorManager>();

            ConfigurePerformanceClient(services);

            // Options are bound from named sections under MetricsStoreInterfaceProvider. A missing
            // section leaves the option defaults in place.
            services.Configure<MetricResamplerOptions>(Configuration.GetSection("MetricsStoreInterfaceProvider:MetricResampler"));
            services.AddSingleton<IMetricSampleStore, MetricSampleStore>();
            services.AddSingleton<IMetricResamplerManager, MetricResamplerManager>();

            ConfigureMetricsStore(services);

            // This is a separate provider built from the registrations so far. Anything it creates
            // is not shared with the application's own container and is disposed when this method
            // returns.
            using var serviceProvider = services.BuildServiceProvider();
            RootServiceLoader.Load(serviceProvider);
        }

        private void ConfigureMetricsStore(IServiceCollection services)
        {
            services.Configure<InstantMetricsStoreOptions>(Configuration.GetSection("MetricsStoreInterfaceProvider:InstantMetricsStore"));

            services.AddSingleton<IInstantMetricsStore, InstantMetricsStore>();
        }

        private void ConfigurePerformanceClient(IServiceCollection services)
        {
            services.AddPerformanceClientServices(
                Configuration.GetSection("MetricsStoreInterfaceProvider:PerformanceStore"),
                GetLoginToken);
        }

        private string GetLoginToken()
        {
            var machineUuid = SMConfigHelper.GetMachineUuid();

            // Uses the platform captured in the constructor. A fresh token is requested for this
            // machine's UUID through the platform authentication service.
            var loginToken = _platform.Services.GetService<IAuthenticationService>().GetLoginToken(machineUuid);

            return loginToken;
        }
    }
}
