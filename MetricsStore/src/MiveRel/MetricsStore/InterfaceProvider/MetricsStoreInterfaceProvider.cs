/*
 * Hosts the Metrics Store REST API as a platform interface provider. Initialization sets up
 * ConfigManager first. LoadSettings, GetCurrentIp and UseKestrel then read its WebHost section to
 * pick ports, bind address, connection limit and which of HTTP or HTTPS to open. LoadSettings also
 * puts the platform and the settings into the SharedDataProvider singleton.
 * WebServiceConfigurator, the startup class passed to ASP.NET Core, reads them back from there, so
 * LoadSettings has to run before the web host builds that class. The nested Settings class holds
 * the fixed product, Swagger and API metadata used to fill in the settings.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Net.Http.Headers;
using Microsoft.OpenApi.Models;
using Microsoft.AspNetCore.Server.Kestrel.Core;

using DraroVia.Common;
using DraroVia.Common.InterfaceProvider.Rest;
using DraroVia.Common.InterfaceProvider.Rest.Configuration;
using DraroVia.Common.ComponentModel;

using MetricsStore.Utils;
using MetricsStore.Utils.Configuration;
using MetricsStore.Utils.Rest;

using MiveRel.MetricsStore.InterfaceProvider.Utils.Configuration;

namespace MiveRel.MetricsStore.InterfaceProvider
{
    public class MetricsStoreInterfaceProvider : InterfaceProviderRest
    {
        public const string ProviderUid = "7F6235CB-3F7B-404A-93A8-38FFE0B9FC5A";
        public const string ProviderType = "MiveRel.MetricsStore.InterfaceProvider";
        public const string ProviderName = "MetricsStoreInterfaceProvider";
        public const string ProviderDescription = "REST provider for MiveRel Metrics Store";

        /// <summary>
        /// The final true is passed to ComponentInfo together with the identity constants declared
        /// above.
        /// </summary>
        public MetricsStoreInterfaceProvider()
            : base(
                new ComponentInfo(
                    ProviderUid,
                    ProviderType,
                    ProviderName,
                    ProviderDescription,
                    true))
        {
            Logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();
        }

        protected override bool OnInitialize(IPlatform platform)
        {
            // Runs ahead of base initialization so the WebHost configuration is ready for the
            // overrides below that read it.
            ConfigManager.Initialize(platform);
            return base.OnInitialize(platform);
        }

        protected override IWebHostBuilder ConfigureAspCore(IWebHostBuilder webHost, InterfaceProviderRestSettings settings)
        {
            return webHost.UseStartup<WebServiceConfigurator>();
        }

        protected override InterfaceProviderRestSettings LoadSettings(IPlatform platform)
        {
            var webHost = ConfigManager.WebHost.Value;
            // Ports fall back to 9600 for HTTP and 9643 for HTTPS when the configuration leaves
            // them unset. For example, with no HTTP port and an HTTPS port of 8443, the result is
            // 9600 and 8443.
            var apiPort = webHost.IsHttpPortSet ? webHost.HttpPort : 9600;
            var apiSslPort = webHost.IsHttpsPortSet ? webHost.HttpsPort : 9643;

            var settings = new InterfaceProviderRestSettings(null)
            {
                API_port = apiPort,
                API_SSL_port = apiSslPort,
                ProviderVerStr = Settings.ProviderVerStr,
                ProviderApiVerStr = Settings.Api.VerStr,
                ProviderApiName = Settings.Api.ProductName,
                ProviderApiDescription = Settings.Api.Description,
                ProviderTermsOfService = Settings.Api.TermsOfService,
                LocalPath = Settings.GetLocalPath(),
                RedirectToHTTPS = false,
                ConfigureIdentity = true,
                ConfigureCors = false,
                EnableHSTS = true,
                DenyXFrame = true,
                UseRequestLogging = true,
                Swagger = new SwaggerSettings
                {
                    Contact = Settings.Swagger.SupportContact,
                    ApiFileName = Settings.Swagger.ApiFileName,
                    EndPointPath = Settings.Swagger.EndPointPath,
                    EndpointDescription = Settings.Swagger.EndpointDescription
                },
                CreateMODTFile = false,
                MaxConcurrentConnections = webHost.MaxConcurrentConnections
            };

            // These values are handed over here because WebServiceConfigurator is created by
            // ASP.NET Core and can only reach them through this singleton. Without these lines its
            // platform and settings would be null.
            var sharedDataProvider = DraroVia.Utils.Singleton<SharedDataProvider>.Instance;
            sharedDataProvider.Platform = platform;
            sharedDataProvider.Settings = settings;

            return settings;
        }

        protected override IPAddress GetCurrentIp()
        {
            var webHost = ConfigManager.WebHost.Value;
            if (webHost.IsIpAddressSet && IPAddress.TryParse(webHost.IpAddress, out var address))
            {
                return address;
            }

            return base.GetCurrentIp();
        }


        protected override void UseKestrel(IWebHostBuilder hostBuilder, string contentRootPath, IPAddress ipAddress, X509Certificate2 sslCert)
        {
            // Kestrel binds to all interfaces (IPAddress.Any) on the ports and connection limit
            // chosen in LoadSettings. HTTP and HTTPS are switched on independently by
            // configuration, and with both off no listener is added here.
            hostBuilder.UseKestrel(options =>
            {
                // Leaves the Server header out of responses.
                options.AddServerHeader = false;

                options.Limits.MaxConcurrentConnections = _settings.MaxConcurrentConnections;

                var webHost = ConfigManager.WebHost.Value;
                if (webHost.UseHttp)
                {
                    options.Listen(IPAddress.Any, _settings.API_port);
                    Logger.Info("Kestrel. Listen HTTP [ip: '{0}', port: '{1}']", IPAddress.Any, _settings.API_port);
                }

                if (webHost.UseHttps)
                {
                    options.Listen(IPAddress.Any, _settings.API_SSL_port, listenOptions =>
                    {
                        // The HTTPS endpoint uses the certificate passed into this method.
                        listenOptions.UseHttps(sslCert);
                    });
                    Logger.Info("Kestrel. Listen HTTPS [ip: '{0}', port: '{1}']", IPAddress.Any, _settings.API_SSL_port);
                }
            }).UseContentRoot(contentRootPath);
        }

        /// <summary>
        /// Fixed metadata used to fill in the REST settings and the Swagger document.
        /// </summary>
        internal static class Settings
        {
            public const string ProviderPublicName = "MiveRel Metrics Store Provider REST";

            public const string ProviderCompanyName = "MiveRel";
            public const string ProviderCompanyEmail = "technical.support@miverel.com";
            public static readonly Uri ProviderCompanyUrl = new Uri("https://www.miverel.example");

            public const string ProviderVerStr = "v2.0.0";

            internal static string GetLocalPath()
            {
                // Returns the directory that contains the executing assembly. Going through
                // Uri.LocalPath turns the location into a local file-system path.
                return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath);
            }

            internal static class Swagger
            {
                public const string ApiFileName = "LanroLiaMetricsStoreApi.xml";
                public const string EndPointPath = "/swagger/v1/swagger.json";
                public const string EndpointDescription = "MiveRel Metrics Store Provider REST API v2.0.0";

                public static readonly OpenApiContact SupportContact = new OpenApiContact
                {
                    Name = ProviderCompanyName,
                    Email = ProviderCompanyEmail,
                    Url = ProviderCompanyUrl
                };
            }

            internal static class Api
            {
                public const string ProductName = "MiveRel Metrics Store Provider REST API";
                public const string VerStr = "v2.0.0";
                public const string Description = "REST endpoint for MiveRel Metrics Store Provider";

                /// <summary>
                /// A relative URI, resolved against the host that serves the API.
                /// </summary>
                public static readonly Uri TermsOfService = new Uri("/termsOfUse", UriKind.Relative);
            }
        }
    }
}
