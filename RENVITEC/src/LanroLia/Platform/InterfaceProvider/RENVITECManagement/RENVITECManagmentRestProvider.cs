/*
 * Hosts the management console's REST API on Kestrel as a platform interface provider: HTTPS only,
 * on every local address, on the port from WebHost:HttpsPort (9443 when unset). The certificate
 * comes from the base class, for the OpenSSL helper's address unless another address is passed in.
 * ConfigureAspCore reads the token validators from the platform configuration, registers one JWT
 * bearer scheme per set of validation parameters, and builds a default policy that accepts any of
 * them. It then hands the platform's sign-in manager and user data provider to the controllers.
 * The root path answers with the product name and build version.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using DraroVia.Common;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.Configuration;
using DraroVia.Common.InterfaceProvider.Rest;
using DraroVia.Common.InterfaceProvider.Rest.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Core;
using LanroLia.Common.SignInManagement;
using LanroLia.Platform.Plugin.RENVITECManagement.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Platform.InterfaceProvider.RENVITECManagement
{
    /// <summary>
    /// REST interface of the RENVITEC management console: HTTPS with the security provider's certificate,
    /// bearer tokens checked with the validation parameters of the registered <see cref="ITokenValidatorsCollection"/>.
    /// </summary>
    public class RENVITECManagmentRestProvider : InterfaceProviderRest
    {
        public const string ProviderUid = "C3A9F2E1-7B4D-4C8E-A1F6-2D9B5E8C4A73";
        private const int DefaultHttpsPort = 9443;

        public RENVITECManagmentRestProvider()
            : base(new ComponentInfo(ProviderUid, typeof(RENVITECManagmentRestProvider).FullName, "RENVITEC management REST",
                "REST provider of the RENVITEC management console", true))
        {
            Logger = PlatformLogManager.GetDefaultLogger();
        }

        protected override InterfaceProviderRestSettings LoadSettings(IPlatform platform)
        {
            return new InterfaceProviderRestSettings(null)
            {
                API_SSL_port = platform.Parameters.AppConfig.GetValue("WebHost:HttpsPort", DefaultHttpsPort),
                LocalPath = AppContext.BaseDirectory,
                CreateMODTFile = false
            };
        }

        /// <summary>
        /// IPAddress.Any binds all network interfaces.
        /// </summary>
        protected override IPAddress GetCurrentIp() => IPAddress.Any;

        protected override X509Certificate2 GetCertificate(string ipAddress = null)
        {
            return base.GetCertificate(ipAddress ?? OpenSSLHelper.IPAddress);
        }

        protected override void UseKestrel(IWebHostBuilder hostBuilder, string contentRootPath, IPAddress ipAddress, X509Certificate2 sslCert)
        {
            // Only an HTTPS endpoint is opened; nothing listens on plain HTTP.
            hostBuilder.UseKestrel(options => options.Listen(ipAddress, _settings.API_SSL_port, listen => listen.UseHttps(sslCert)))
                .UseContentRoot(contentRootPath);
            Logger.Info("Listening on HTTPS [ip: '{0}', port: '{1}', certificate: '{2}']", ipAddress, _settings.API_SSL_port, sslCert?.Thumbprint);
        }

        protected override IWebHostBuilder ConfigureAspCore(IWebHostBuilder webHost, InterfaceProviderRestSettings settings)
        {
            // The cast requires the platform to be a PlatformService; any other type throws
            // InvalidCastException here.
            IPlatformConfiguration cfg = ((PlatformService)_platform).Configuration;
            var validationParameters = cfg.GetServiceInstance<ITokenValidatorsCollection>().TokenValidationParameters;
            var schemes = validationParameters.Select(p => p.AuthenticationType).ToArray();

            return webHost
                .ConfigureServices(services =>
                {
                    // The first validator's scheme becomes the default scheme; if there are no
                    // validators, schemes is empty and this throws IndexOutOfRangeException while
                    // the services are configured.
                    var authentication = services.AddAuthentication(schemes[0]);
                    foreach (var parameters in validationParameters)
                        authentication.AddJwtBearer(parameters.AuthenticationType, o => o.TokenValidationParameters = parameters);
                    // The default policy lists every scheme, so a token valid under any one of
                    // them satisfies a plain [Authorize].
                    services.AddAuthorization(o => o.DefaultPolicy = new AuthorizationPolicyBuilder(schemes).RequireAuthenticatedUser().Build());
                    // The platform's own instances are registered as singletons, so the
                    // controllers share the objects the platform holds.
                    services.AddSingleton(cfg.GetServiceInstance<ISignInManager>());
                    services.AddSingleton(cfg.GetServiceInstance<IUserDataProvider<DtoUserIdentity>>());
                    services.AddControllers().AddNewtonsoftJson();
                })
                .Configure(app =>
                {
                    // Routing comes before authentication and authorization so the authorization
                    // middleware can see the selected endpoint's metadata.
                    app.UseRouting();
                    app.UseAuthentication();
                    app.UseAuthorization();
                    app.UseEndpoints(endpoints =>
                    {
                        endpoints.MapGet("/", () => new { Product = "MiveRel RENVITEC", Version = cfg.BuildVersion });
                        endpoints.MapControllers();
                    });
                });
        }
    }
}
