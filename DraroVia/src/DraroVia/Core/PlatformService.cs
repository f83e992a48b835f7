/*
 * Starts, runs and stops the platform. Initialize loads parameters and logging, builds a
 * configuration with default services, lets the application adjust it, publishes the services, and
 * then initializes the event log, plug-ins and interface providers in that order. Run blocks the
 * calling thread on an event that Stop or Shutdown sets, and Shutdown resets interface providers
 * before plug-ins.
 */
using System;
using System.Threading;
using DraroVia.Common;
using DraroVia.Common.Authentication;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Common.Services;
using DraroVia.Common.Tasks;
using DraroVia.Core.ApplianceSettings;
using DraroVia.Core.Environment;
using DraroVia.Core.EventLog;
using DraroVia.Core.InterfaceProvider;
using DraroVia.Core.Plugin;
using DraroVia.Core.Services;
using DraroVia.Utils;
using NLog;

namespace DraroVia.Core
{
    /// <summary>
    /// The running platform: configuration, services and components, handed to components as <see cref="IPlatform"/>.
    /// </summary>
    public class PlatformService : IPlatform, IPlatformService
    {
        /// <summary>
        /// Signalled by Stop and Shutdown to release Run; reset by Initialize so a re-initialized
        /// platform blocks again.
        /// </summary>
        private readonly ManualResetEventSlim _stopRequested = new ManualResetEventSlim(false);
        /// <summary>
        /// Replaced in Initialize once the log manager has read the configuration.
        /// </summary>
        private ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private PlatformConfiguration _cfg;
        /// <summary>
        /// Rebuilt on each Initialize, so services published by an earlier run are dropped.
        /// </summary>
        private ServiceProvider _services = new ServiceProvider();

        /// <summary>
        /// Application name the platform runs for.
        /// </summary>
        public string Name { get; internal set; }

        public IPlatformServiceProvider Services => _services;

        /// <summary>
        /// The configuration the application built (its registered services).
        /// </summary>
        public IPlatformConfiguration Configuration => _cfg;

        public string Pid => System.Environment.ProcessId.ToString();

        public IPlatformParameters Parameters => Singleton<PlatformParametersRepository>.Instance;

        public ILogger CreateLogger(string name) => PlatformLogManager.GetDefaultLogger(name);

        /// <summary>
        /// Null before Initialize has built the configuration.
        /// </summary>
        public ISecurityProvider GetSecurityProvider() => _cfg?.GetServiceInstance<ISecurityProvider>();

        /// <summary>
        /// No task manager is configured: plug-in commands are executed synchronously.
        /// </summary>
        public ITaskManager GetTaskManager() => null;

        /// <summary>
        /// Loads parameters and log settings, builds the configuration (defaults, then <paramref name="cfgAction"/>),
        /// publishes the services and initializes and starts plug-ins and interface providers.
        /// </summary>
        public void Initialize(string[] args, Action<IPlatformConfiguration> cfgAction)
        {
            _stopRequested.Reset();

            var parameters = Singleton<PlatformParametersRepository>.Instance;
            parameters.Initialize(args);
            // The repository is initialized first and the command line arguments imported
            // afterwards; both receive the same args.
            parameters.ImportCommandLineArguments(args);

            // Logging is configured from the application config before the logger is fetched
            // again, so the messages below use that configuration.
            PlatformLogManager.Initialize(parameters.AppConfig);
            _logger = PlatformLogManager.GetDefaultLogger();
            _logger.Info("Starting '{0}' [pid: {1}]", Name, Pid);

            var cfg = new PlatformConfiguration();
            cfg.SetName(Name);
            cfg.BindPlatformParameters(parameters);
            // The defaults are set before cfgAction runs, so the application sees them;
            // IPersistStorage is resolved through whatever IPersistService the configuration
            // holds.
            cfg.SetDefault<ISecurityProvider>(c => new Security.SecurityProvider(c.GetServiceInstance<SSLCertificateParameters>()))
               .SetDefault<IAuthenticationService>(c => new AuthenticationService(c))
               .SetDefault<IAuthorizationService>(c => new AuthorizationService(c))
               .SetDefault<ILogService>(c => Singleton<LogServiceManager>.Instance)
               .SetDefault<IPlatformApplianceManagementService>(c => PlatformApplianceManagementService.CreateInstance())
               .SetDefault<IPluginsService>(c => PluginsService.CreateInstance())
               .SetDefault<ILogEventsService>(c => Singleton<LogEventsManager>.Instance)
               .SetDefault<IPersistService>(c => new DraroVia.Common.Storage.JsonStorage.JsonPersistService(AppContext.BaseDirectory))
               .SetDefault<DraroVia.Common.Storage.IPersistStorage>(c => c.GetServiceInstance<IPersistService>().Storage);
            // Assigned before cfgAction and Publish, so GetSecurityProvider and Publish read this
            // configuration.
            _cfg = cfg;

            cfgAction?.Invoke(cfg);

            _services = new ServiceProvider();
            Publish<IAuthenticationService>();
            Publish<IAuthorizationService>();
            // No default for this service is set here, so it is published only if the application
            // configured one.
            Publish<IPlatformAuthenticator>();
            Publish<ILogService>();
            Publish<IPlatformApplianceManagementService>();
            Publish<IPluginsService>();
            Publish<ILogEventsService>();
            Publish<IPersistService>();

            // The event log comes first, then plug-ins, then interface providers; Shutdown resets
            // the last two in the opposite order.
            Singleton<LogEventsManager>.Instance.Initialize(cfg);
            Singleton<PluginsManager>.Instance.Initialize(cfg);
            Singleton<InterfaceProvidersManager>.Instance.Initialize(cfg);
            _logger.Info("'{0}' started", Name);
        }

        /// <summary>
        /// Blocks until <see cref="Stop"/> is called.
        /// </summary>
        public void Run() => _stopRequested.Wait();

        /// <summary>
        /// Ends <see cref="Run"/>.
        /// </summary>
        public void Stop() => _stopRequested.Set();

        /// <summary>
        /// Stops interface providers and unloads plug-ins.
        /// </summary>
        public void Shutdown()
        {
            _logger.Info("Stopping '{0}'", Name);
            Singleton<InterfaceProvidersManager>.Instance.Reset();
            Singleton<PluginsManager>.Instance.Reset();
            // Also releases Run, so Shutdown alone ends a blocked Run.
            _stopRequested.Set();
            _logger.Info("'{0}' stopped", Name);
        }

        /// <summary>
        /// Only services the configuration resolves to a non-null instance are registered; the
        /// security provider is not published here and is reached through GetSecurityProvider.
        /// </summary>
        private void Publish<T>() where T : class, DraroVia.Common.IPlatformService
        {
            var service = _cfg.GetServiceInstance<T>();
            if (service != null)
                _services.RegisterService(service);
        }
    }
}
