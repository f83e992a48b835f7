/*
 * Abstract base for components that serve a REST interface through an ASP.NET Core web host on
 * Kestrel. OnInitialize loads settings via the subclass's LoadSettings, stores the platform,
 * builds the host through overridable configuration steps and may write a service summary file.
 * Start then runs the host, and Reset stops it and deletes that file. Settings and platform must
 * be stored before the host is configured, because the Kestrel endpoints, the listening address
 * and the certificate are all read from them.
 */
using DraroVia.Common.InterfaceProvider.Rest.Configuration;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.Security;
using DraroVia.Common.Services;
using DraroVia.Common.DTO;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Cors.Infrastructure;
using System.Reflection.Emit;
using NLog.Web;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    public abstract class InterfaceProviderRest : ComponentModel.InterfaceProvider.InterfaceProvider
    {
        /// <summary>
        /// GetServiceSummaryFile places this file next to this library's assembly. It is written
        /// during initialization and removed on Reset.
        /// </summary>
        private readonly string _summaryFileName = "service_summary.txt";
        protected InterfaceProviderRestSettings _settings;
        protected IWebHost _host;

        protected InterfaceProviderRest(ComponentInfo providerInfo)
            : base(providerInfo)
        {}


        public override void Start()
        {
            try
            {
                // RunAsync is not awaited, so the host keeps running in the background. The
                // faulted check only surfaces failures already present when RunAsync returns,
                // which Wait rethrows as an AggregateException. Start needs a host built by a
                // successful OnInitialize.
                var watchDogTask = _host?.RunAsync();

                if (watchDogTask.IsFaulted)
                {
                    watchDogTask.Wait();
                }

                Logger.Info("Host is now listening");
            }
            catch (Exception ex)
            {
                LogRestInterfaceProviderExceptions(ex, "Starting web host error.");
                throw;
            }
        }

        protected override bool OnInitialize(IPlatform platform)
        {
            try
            {
                // Both fields are set before the host is built, since ConfigureAspSSL reads them
                // for the port, address and certificate.
                _settings = LoadSettings(platform);
                _platform = platform;
                ModelsMapper = new ComponentsModelMapper();


                InitializeProviderEnv();
                var webHost = WebHost.CreateDefaultBuilder();

                try
                {
                    webHost.UseSetting(WebHostDefaults.DetailedErrorsKey, "true");

                    // The builders returned by these hooks are ignored, so overrides must change
                    // the builder they are given rather than return another one.
                    ConfigureAspCore(webHost, _settings);
                    ConfigureAspLogging(webHost);
                    ConfigureAspSSL(webHost);

                    _host = webHost.Build();

                }
                catch (Exception ex)
                {
                    // A build failure is recorded, logged and reported as false instead of thrown.
                    InitializationException = ex;
                    LogRestInterfaceProviderExceptions(ex, "Web application host build error.");
                    return false;
                }


                if (_settings.CreateMODTFile)
                {
                    // This runs after the host is built. If it throws, for example when
                    // GetCertificate returns null, the outer catch still reports initialization as
                    // failed.
                    CreateMOTDFile(GetServiceSummaryFile(),
                        GetBuildNumber(),
                        GetBuildDate(),
                        GetCurrentIp()?.ToString(),
                        _settings.API_port,
                        GetCertificate().Thumbprint);
                }

                return true;
            }
            catch (Exception ex)
            {
                InitializationException = ex;
                LogRestInterfaceProviderExceptions(ex, "Web host initialization error.");
                return false;
            }
        }

        public override void Reset(List<DtoNamedParameter> parameters)
        {
            base.Reset(parameters);

            // A zero timeout stops the host with no grace period for requests in progress. Wait
            // blocks until it has stopped, and only then is the summary file removed.
            _host.StopAsync(TimeSpan.FromMilliseconds(0)).Wait();
            DeleteServiceSummaryFile();
        }

        protected virtual void InitializeProviderEnv()
        { }

        protected virtual IWebHostBuilder ConfigureAspCore(IWebHostBuilder webHost, InterfaceProviderRestSettings settings)
        {
            return webHost;
        }

        protected virtual IWebHostBuilder ConfigureAspLogging(IWebHostBuilder hostBuilder)
        {
            // Clears the default logging providers so that log output goes through NLog alone.
            return hostBuilder.ConfigureLogging(logging =>
            {
                logging.ClearProviders();
            }).UseNLog();
        }

        protected virtual void UseKestrel(IWebHostBuilder hostBuilder,
            string contentRootPath,
            IPAddress ipAddress,
            X509Certificate2 sslCert)
        {
            hostBuilder
                .UseKestrel(options =>
            {
                // Leaves the Server header out of responses.
                options.AddServerHeader = false;
                // Opens two endpoints on the same address: plain HTTP on API_port, and HTTPS with
                // the given certificate on API_SSL_port.
                options.Listen(ipAddress, _settings.API_port);
                options.Listen(ipAddress, _settings.API_SSL_port, listenOptions =>
                {
                    listenOptions.UseHttps(sslCert);
                });
            })
                .UseContentRoot(contentRootPath);
        }

        protected virtual void CreateMOTDFile(string serviceSummaryFile,
            string assemblyVersion,
            string dateVersion,
            string ipAddress,
            int port,
            string certificateThumbprint)
        {
            Logger.Info("MOTD file creating ... [TBD]");
            Logger.Debug("MOTD path: " + GetServiceSummaryFile() + ")");

            // CreateText replaces any existing file. Each line ends with a bare newline on every
            // platform. The web console line uses the plain HTTP port passed in.
            StreamWriter summaryFile = File.CreateText(serviceSummaryFile);
            summaryFile.Write("=====================================================================\n");
            summaryFile.Write($"Build: {assemblyVersion} ({dateVersion})\n");
            summaryFile.Write($"Web console: http://{ipAddress}:{port}\n");
            summaryFile.Write("SSL certificate fingerprint: " + certificateThumbprint + "\n");
            summaryFile.Write("=====================================================================\n");
            summaryFile.Close();
        }

        protected virtual IPAddress GetCurrentIp()
        {
            var networkConfig = _platform.Services.GetService<IPlatformApplianceManagementService>();
            string ipAddr = networkConfig.CurrentNetworkSettings.IpAddress;

            // Missing or unparseable address text falls back to IPAddress.Any. Kestrel then
            // listens on all interfaces, and the summary file shows 0.0.0.0.
            if (!IPAddress.TryParse(ipAddr, out var ipAddress))
            {
                ipAddress = IPAddress.Any;
            }

            return ipAddress;
        }

        protected virtual X509Certificate2 GetCertificate(string ipAddress = null)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                // Without an explicit address, the certificate is requested for the current
                // address from GetCurrentIp.
                ipAddress = GetCurrentIp().ToString();
            }

            // Returns null when the platform has no security provider.
            return _platform.GetSecurityProvider()?.GetHttpsCertificate(ipAddress, null);
        }


        protected IWebHostBuilder ConfigureAspSSL(IWebHostBuilder hostBuilder)
        {
            X509Certificate2 sslCert = GetCertificate();
            string contentRootPath = _settings.LocalPath;

            // The content root comes from the settings' LocalPath.
            UseKestrel(hostBuilder, contentRootPath, GetCurrentIp(), sslCert);

            return hostBuilder;
        }

        protected virtual void LogRestInterfaceProviderExceptions(Exception ex, string errorDescription)
        {
            Logger.Error(errorDescription + " [Error:'" + ex.Message + "']");

            if (ex.InnerException != null)
            {
                // Only the first inner exception's message is logged, and only at debug level, as
                // is the stack trace.
                Logger.Debug("Inner exception message: " + ex.InnerException.Message);
            }

            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                Logger.Debug("Stack Trace: " + Environment.NewLine + ex.StackTrace);
            }
        }

        protected virtual string GetBuildNumber()
        {
            DtoServiceHostSettings serviceSettings = _platform.Services.GetService<IPlatformApplianceManagementService>().GetServiceHostSettings();
            // Formatted as Version.Build from the service host settings.
            return $"{serviceSettings.Version}.{serviceSettings.Build}";
        }

        protected virtual string GetBuildDate()
        {
            // Uses the file creation time of the assembly that holds this class, not the entry
            // assembly, formatted as a short date in the current culture.
            return File.GetCreationTime(Assembly.GetExecutingAssembly().Location).ToShortDateString();
        }

        protected virtual string GetServiceSummaryLocation()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        protected virtual string GetServiceSummaryFile()
        {
            return Path.Combine(GetServiceSummaryLocation(), _summaryFileName);
        }

        protected ComponentsModelMapper ModelsMapper { get; private set; }

        private void DeleteServiceSummaryFile()
        {
            Logger.Trace("Deleting MOTD file " + GetServiceSummaryFile());
            // File.Delete does nothing for a missing file. Other failures are logged and swallowed
            // so that Reset finishes.
            try
            {
                File.Delete(GetServiceSummaryFile());
            }
            catch (Exception ex)
            {
                Logger.Error("Delete MOTD file error : " + ex.Message);
            }
        }

        /// <summary>
        /// Called first in OnInitialize. The result is read for the ports and LocalPath, so it must
        /// not be null.
        /// </summary>
        protected abstract InterfaceProviderRestSettings LoadSettings(IPlatform platform);
    }
}
