/*
 * Checks at startup that the root services can be built. It resolves IMetricsStore first and
 * IMetricService second, and calls the metric service with an empty save request. Each failure is
 * logged and rethrown as a RootServiceInitializationException with a hint, which points at the
 * database for the store and at configuration for the metric service. The helpers read settings
 * through IOptions, falling back to a default instance, and turn configured file paths into
 * absolute ones.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using MiveRel.MetricsStore.InterfaceProvider.Exceptions;
using MiveRel.MetricsStore.Performance.Client;
using NLog;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.Settings;
using System.Collections.Generic;
using System.IO;
using MiveRel.MetricsStore.InterfaceProvider.DataServices;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.InterfaceProvider.Utils
{
    internal static class RootServiceLoader
    {
        private const string Appsettings = "appsettings.json";
        private static readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public static void Load(IServiceProvider services)
        {
            _logger.InfoMethodStarted(nameof(Load));

            try
            {
                _logger.Info("Try to load service '{0}'", nameof(IMetricsStore));
                // Resolving the service is enough to force its construction, which is where
                // connection problems would surface.
                var metricsStore = services.GetRequiredService<IMetricsStore>();
                _logger.Info("Service '{0}' successfully loaded", nameof(IMetricsStore));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to load service '{0}'", nameof(IMetricsStore));
                // The original exception is kept as the inner exception.
                throw new RootServiceInitializationException("Unable to create IMetricsStore. Check connection to the underlying database and ensure database connection string, credentials and etc. are valid.", exception);
            }

            try
            {
                _logger.Info("Try to load service '{0}'", nameof(IMetricService));
                var metricService = services.GetRequiredService<IMetricService>();
                // An empty metric list exercises the service's save path with no data, so
                // configuration problems show up here rather than on the first real request.
                metricService.SaveMetrics(new SaveTelegrafMetricsRequest { Metrics = new List<TelegrafMetric>() });
                _logger.Info("Service '{0}' successfully loaded", nameof(IMetricService));
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to load service '{0}'", nameof(IMetricService));
                // The inner exception's message is copied into the text so the cause shows up
                // without unwrapping.
                throw new RootServiceInitializationException($"Unable to create {nameof(IMetricService)}. Details: '{exception.Message}'. Check appsettings.json and other configuration files.", exception);
            }

            _logger.InfoMethodFinished(nameof(Load));
        }

        /// <summary>
        /// Get paths to the configuration files.
        /// </summary>
        private static List<string> GetConfigsPaths(IServiceProvider service)
        {
            var config = service.GetService<IConfigurationRoot>();

            ServiceSettings? serviceSettings = GetSettings<ServiceSettings>(service);
            // A null or empty configured path falls back to the default.
            string? machineUuidPath = GetFullPath(serviceSettings?.MachineUuidPath, "/etc/miverel/machine.uuid");

            return new List<string>
            {
                machineUuidPath
            };
        }

        /// <exception cref="IOException">An I/O error occurred when converting <paramref name="path"/> into absolute path.</exception>

        private static string GetFullPath(string? path, string defaultPath)
        {
            // A relative path is resolved against the current working directory; for example,
            // "machine.uuid" with a working directory of /app becomes /app/machine.uuid.
            path = Path.GetFullPath(path != null && path.Length != 0 ? path : defaultPath);
            return path;
        }

        private static T GetSettings<T>(IServiceProvider service)
            where T : class, new()
        {
            var settings = default(T);

            try
            {
                // GetService returns null when IOptions<T> is not registered. Errors thrown while
                // binding options are caught and logged.
                settings = service.GetService<IOptions<T>>()?.Value;
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Failed to get 'T' from 'appsettings.json'.");
            }

            // Never returns null; a missing or failed setting yields a default-constructed T.
            return settings ?? new T();
        }
    }
}
