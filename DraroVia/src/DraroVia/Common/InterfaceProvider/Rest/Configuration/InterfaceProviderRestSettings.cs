using Microsoft.AspNetCore.Rewrite;

using Microsoft.OpenApi.Models;
using DraroVia.Common.ComponentModel.InterfaceProvider;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using DraroVia.Common.Log;
using DraroVia.Common.Security;

namespace DraroVia.Common.InterfaceProvider.Rest.Configuration
{
    /// <summary>
    /// Settings read by InterfaceProviderRest. API_port is used for the plain listener and the
    /// summary file URL, and API_SSL_port for the HTTPS listener.
    /// </summary>
    public class InterfaceProviderRestSettings : InterfaceProviderSettings
    {
        public InterfaceProviderRestSettings(OpenApiContact contact = null) : base(contact)
        {
        }


        /// <summary>
        /// Gets or sets the port the server listens on for HTTP
        /// </summary>
        public int API_port { get; set; }

        /// <summary>
        /// Gets or sets the port the server listens on for HTTPS
        /// </summary>
        public int API_SSL_port { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Indentity service should be configured
        /// </summary>
        public bool ConfigureIdentity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the server should redirect the request from
        /// HTTP to HTTPs
        /// </summary>
        public bool RedirectToHTTPS { get; set; }

        public bool EnableHSTS { get; set; }
        
        public bool DenyXFrame { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the configure cors
        /// </summary>
        /// <value><c>true</c> if [configure cors]; otherwise, <c>false</c>.</value>
        public bool ConfigureCors { get; set; }

        /// <summary>
        /// Gets or sets the origins allowed to make cross-origin requests with credentials when <see cref="ConfigureCors"/> is set
        /// </summary>
        public string[] CorsOrigins { get; set; } = System.Array.Empty<string>();

        /// <summary>
        /// Defaults to true. When set, initialization writes the service summary file, which needs
        /// a certificate for its thumbprint.
        /// </summary>
        public bool CreateMODTFile { get; set; } = true;

        /// <summary>
        /// Gets or sets/sets the SwaggerDefinition filename
        /// </summary>
        /// <value>The swagger definition.</value>
        public  SwaggerSettings Swagger { get; set; }


        public string ProviderSwaggerApiFileName { get; set; }

        public  string SwaggerEndPointPath { get; set; }

        public  string SwaggerEndpointDescription { get; set; }


        /// <summary>Gets or sets a value indicating whether the configure swagger</summary>
        /// <value><c>true</c> if [configure swagger]; otherwise, <c>false</c>.</value>
        public bool ConfigureSwagger { get; set; }

        /// <summary>Gets or sets the Maximum concurrent connections for Restprovider</summary>
        /// <default> 250</default>
        public long MaxConcurrentConnections { get; set; } = 250;

        public SSLCertificateParameters SSLCertificateSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the interface provider should use request log
        /// middleware
        /// </summary>
        public bool UseRequestLogging { get; set; }
    }

    /// <summary>
    /// IsConfigured defaults to true, while ConfigureSwagger on the provider settings defaults to
    /// false.
    /// </summary>
    public class SwaggerSettings
    {
        /// <summary>Gets or sets a value indicating whether the configure swagger is enabled</summary>
        /// <value><c>true</c> if [is configured]; otherwise, <c>false</c>. Default is true</value>
        public bool IsConfigured { get; set; } = true;

        /// <summary>
        /// Gets or sets/sets the SwaggerDefinition filename
        /// </summary>
        /// <value>The swagger definition.</value>
        public string ApiFileName { get; set; }

        /// <summary>
        /// Gets or sets the swagger endpoint path
        /// </summary>
        /// <value>The swagger endpoint path.</value>
        public string EndPointPath { get; set; }


        public string EndpointDescription { get; set; }

        /// <summary>
        /// Gets/sets the <see href="https://swagger.io/docs/specification/api-host-and-base-path/">Contact</see> info for the exposed API
        /// </summary>
        /// <value>A contact object with or null</value>
        public OpenApiContact Contact { get; set; }
    }

    public class WebConfiguration
    {
        /// <summary>
        /// Public fields, both null unless a caller supplies option objects.
        /// </summary>
        public Microsoft.AspNetCore.Builder.DefaultFilesOptions DefaultFiles = null;
        public Microsoft.AspNetCore.Builder.StaticFileOptions  StaticFiles = null;
    }
}
