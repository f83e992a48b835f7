/*
 * Wires the metrics store into a dependency injection container. The given configuration is bound
 * to MetricsStoreOptions, and a singleton provider is registered that builds itself from those
 * options. The metrics store and the metrics collector are then registered as singletons that are
 * taken from that provider. Nothing is built at registration time: the provider is created the
 * first time any of the three services is resolved. The caller's login token factory is attached
 * to the remote store options at that point.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MiveRel.MetricsStore.Performance.Client.Options;

namespace MiveRel.MetricsStore.Performance.Client.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddPerformanceClientServices(this IServiceCollection services,
            IConfiguration metricsStoreConfig, Func<string> loginTokenFactory)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (metricsStoreConfig == null)
            {
                throw new ArgumentNullException(nameof(metricsStoreConfig));
            }

            if (loginTokenFactory == null)
            {
                throw new ArgumentNullException(nameof(loginTokenFactory));
            }

            services.Configure<MetricsStoreOptions>(metricsStoreConfig);
            // The token factory is a delegate, so configuration binding cannot supply it. It is
            // copied onto the bound RemoteStore options here, before the provider reads them. If
            // the RemoteStore section is null, the factory is dropped.
            services.AddSingleton<IMetricsStoreProvider, MetricsStoreProvider>(servs =>
            {
                var options = servs.GetRequiredService<IOptions<MetricsStoreOptions>>().Value;

                if (options.RemoteStore != null)
                {
                    options.RemoteStore.LoginTokenFactory = loginTokenFactory;
                }
                return new MetricsStoreProvider(options);
            });

            // Registered under the static return type of GetMetricsStore. The factory asks the
            // single provider instance for the store, and the container keeps the first result for
            // every later resolution.
            services.AddSingleton(servs =>
            {
                var options = servs.GetRequiredService<IMetricsStoreProvider>();
                return options.GetMetricsStore();
            });

            services.AddSingleton(servs =>
            {
                var options = servs.GetRequiredService<IMetricsStoreProvider>();
                return options.GetMetricsCollector();
            });

            return services;
        }
    }
}
