/*
 * Abstract ASP.NET Core startup base that a host drives in two phases: `ConfigureServices`
 * registers services, then `Configure` builds the request pipeline. Service registration runs in a
 * fixed order: the platform instance, the model mapper (built-in bindings, then subclass
 * bindings), subclass components, data services with their repository, then MVC, CORS, HSTS,
 * antiforgery, Swagger and identity as switched on by `_settings`. `Configure` reads the same
 * `_settings` to decide which middleware to add, ending with static files, the exception
 * middleware and MVC routing. Most steps are virtual so a subclass can replace one piece without
 * rewriting the sequence; the abstract members must supply the app-specific registrations.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Microsoft.IdentityModel.Tokens;
using DraroVia.Common.InterfaceProvider.Rest.Extensions;
using DraroVia.Common.InterfaceProvider.Rest.Swagger.Filters;
using DraroVia.Common.Log;
using System;
using System.IO;
using DraroVia.Common.InterfaceProvider.Rest.Configuration;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;
using Microsoft.AspNetCore.Hosting;
using DraroVia.Common.Data.Model.Mapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using DraroVia.Common.Authentication;
using Microsoft.AspNetCore.Identity;
using Swashbuckle.AspNetCore.SwaggerGen;

using DraroVia.Common.Authentication.DTO;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    /// <summary>
    /// The asp.net rest service starter
    /// </summary>
    public abstract class WebServiceStarter
    {
        /// <summary>
        /// Named after the runtime type in the constructor, so log lines carry the concrete
        /// subclass name rather than this base class.
        /// </summary>
        protected readonly NLog.ILogger _logger;
        /// <summary>
        /// Registered as a singleton and used to look up the authentication service; `AddSingleton`
        /// rejects a null instance, so it must be set before `ConfigureServices`.
        /// </summary>
        protected IPlatform _platform;
        /// <summary>
        /// Dereferenced without null checks in both phases, so it must be assigned before
        /// `ConfigureServices` is called.
        /// </summary>
        protected InterfaceProviderRestSettings _settings;

        /// <summary>
        /// Configures the components the platform requires
        /// </summary>
        /// <param name="services">The ASP services</param>
        protected abstract void ConfigureComponents(IServiceCollection services);

        /// <summary>Configures the platform model mappers tool</summary>
        /// <param name="mapper">The model mapper to configure</param>
        /// <param name="services">The services to configure</param>
        protected abstract void ConfigureModelMappers(ComponentsModelMapper mapper, IServiceCollection services);

        /// <summary>
        /// Configures the data services repository and implementation
        /// </summary>
        /// <param name="services">The ASP services</param>
        protected abstract void ConfigureDataServices(IServiceCollection services);


        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceStarter"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        protected WebServiceStarter(IConfiguration configuration)
        {
            Configuration = configuration;

            // `GetType()` returns the derived type here, since constructors run on the final
            // object.
            _logger = PlatformLogManager.GetDefaultLogger(GetType().FullName);
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public IConfiguration Configuration { get; }

        /// <summary>
        /// Configures the services.
        /// </summary>
        /// <param name="services">The services.</param>
        public void ConfigureServices(IServiceCollection services)
        {
            _ = services.AddSingleton(_platform);

            //Configure model mapper
            var modelMapper = new ComponentsModelMapper();
            // Platform bindings are added before the subclass hook so the subclass can add to or
            // replace them on the same mapper.
            modelMapper.BindPlatformModelMappers();
            ConfigureModelMappers(modelMapper, services);
            // The factory always returns this one prebuilt mapper, so every resolution shares the
            // bindings configured above.
            _ = services.AddSingleton<IModelsMapper, ComponentsModelMapper>(ctx => modelMapper);

            ConfigureComponents(services);

            ConfigureDataServices(services);
            // The repository receives the service provider itself, so it can resolve the data
            // services registered by `ConfigureDataServices` at run time.
            _ = services.AddSingleton<IDataServiceRepository, DataServiceRepository>(ctx => {
                return new DataServiceRepository(ctx);
            });

            ConfigureAspServices(services);

            // Runs last, after identity, so authorization policies can rely on the authentication
            // schemes already added.
            ConfigureAuthorization(services);
        }

        /// <summary>
        /// Configures the specified application.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="env">The env.</param>
        public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env, IServiceProvider service)
        {
            // Any failure while building the pipeline is logged and then rethrown, so host startup
            // still fails.
            try
            {
                //use HTTP request logging
                if (_settings.UseRequestLogging)
                {
                    // Added first so every later middleware, Swagger included, is logged.
                    _ = app.UseRequestLogging();
                }

                //enable swagger
                if (_settings.Swagger.IsConfigured)
                {
                    // Placed before authentication, so the Swagger JSON and UI are served without
                    // passing through the authentication middleware.
                    EnableSwaggerMiddleware(app);
                }

                //use authentication
                if (_settings.ConfigureIdentity)
                {
                    // Must come before MVC so controllers see the authenticated user.
                    _ = app.UseAuthentication();
                }

                //use default CORS policy
                if (_settings.ConfigureCors)
                {
                    // Credentials are allowed only together with the explicit origin list; ASP.NET
                    // Core refuses `AllowCredentials` combined with any-origin.
                    _ = app.UseCors(builder =>
                        builder
                            .AllowAnyMethod()
                            .AllowAnyHeader()
                            .WithOrigins(_settings.CorsOrigins)
                            .AllowCredentials());
                }

                //determine system mode
                if (env.IsDevelopment())
                {
                    // Shows detailed error pages only in Development.
                    _ = app.UseDeveloperExceptionPage();
                    PlatformLogManager.GetDefaultLogger()?.Info("Entered the development mode");
                }
                else
                {
                    // Elsewhere errors are re-executed at `/Home/Error`, and HSTS headers are only
                    // ever sent outside Development.
                    _ = app.UseExceptionHandler("/Home/Error");
                    //enable HSTS
                    if (_settings.EnableHSTS) _ = app.UseHsts();
                }

                //enable X Frame settings
                if (_settings.DenyXFrame)
                {
                    // Headers are added before `next()` runs, so they are in place before any
                    // later middleware starts writing the response.
                    _ = app.Use(async (context, next) =>
                    {
                        context.Response.Headers.Add("X-Frame-Options", "DENY");
                        context.Response.Headers.Add("X-Content-Type-Options", "nosniff");
                        context.Response.Headers.Add("Content-Security-Policy",
                            "default-src 'self'; script-src 'self' 'sha256-GKLBy8EfwmOuyY6m45ZIus8BdCZhT46qtS90Swc8ph4='; style-src 'self' 'unsafe-inline'; font-src 'self' 'unsafe-inline';img-src 'self' data:;");
                        context.Response.Headers.Add("Referrer-Policy", "no-referrer");
                        await next();
                    });
                }

                //enable HTTPS
                if (_settings.RedirectToHTTPS)
                {
                    // Permanent 301 redirect to HTTPS on the configured SSL port.
                    _ = app.UseRewriter(new Microsoft.AspNetCore.Rewrite.RewriteOptions().AddRedirectToHttps(301, _settings.API_SSL_port));
                }

                //configure the static file
                var webConfig = GetWebConfiguration();
                // A null web configuration, which `GetWebConfiguration` returns unless overridden,
                // falls back to the framework defaults.
                if (webConfig?.DefaultFiles == null)
                {
                    // Default-file handling only rewrites the path (for example `/` to
                    // `/index.html`), so it has to precede `UseStaticFiles`, which actually serves
                    // the file.
                    _ = app.UseDefaultFiles();
                }
                else
                {
                    _ = app.UseDefaultFiles(webConfig?.DefaultFiles);
                }

                if (webConfig?.StaticFiles == null)
                {
                    _ = app.UseStaticFiles();
                }
                else
                {
                    _ = app.UseStaticFiles(webConfig?.StaticFiles);
                }
                
                //global exception handler
                _ = app.UseExceptionMiddleware();

                // MVC is the last step, so requests not handled by static files reach the
                // controllers.
                UseMvc(app);
            }
            catch (Exception ex)
            {
                LogWebServiceStartupExceptions(ex, "Configuration HTTP request error.");
                throw;
            }
        }

        /// <summary>
        /// Configure the ASP services
        /// </summary>
        /// <param name="services">The services</param>
        protected virtual void ConfigureAspServices(IServiceCollection services)
        {
            //configure CORS
            if (_settings.ConfigureCors) _ = services.AddCors();

            //enable HSTS
            if (_settings.EnableHSTS) _ = services.AddHsts(options => {
                // Preload and subdomains are off, so only this host is pinned to HTTPS, for 365
                // days.
                options.Preload = false;
                options.IncludeSubDomains = false;
                options.MaxAge = TimeSpan.FromDays(365);
            });

            //Add ASP MVC service
            AddMvcService(services);

            //Add Antiforgery service
            AddAntiforgeryService(services);

            //configure swagger
            if (_settings.Swagger.IsConfigured) ConfigureSwagger(services);

            //configure identity
            if (_settings.ConfigureIdentity) ConfigureIdentity(services);
        }

        /// <summary>
        /// Add Antiforgery service
        /// </summary>
        /// <param name="services">The services</param>
        protected virtual void AddAntiforgeryService(IServiceCollection services)
        {
            // The antiforgery token cookie is named `_af`, hidden from scripts and sent only over
            // HTTPS; clients must echo the token in the `X-XSRF-TOKEN` header.
            services.AddAntiforgery(options => {
                options.Cookie.Name = "_af";
                options.Cookie.HttpOnly = true;
                options.Cookie.SecurePolicy = Microsoft.AspNetCore.Http.CookieSecurePolicy.Always;
                options.HeaderName = "X-XSRF-TOKEN";
            });
        }

        /// <summary>
        /// Use ASP MVC
        /// </summary>
        /// <param name="app">The applicaton</param>
        protected virtual void UseMvc(IApplicationBuilder app)
        {
            // Conventional routing; routes are tried in order, so the default route is matched
            // before the catch-all.
            _ = app.UseMvc(routes =>
            {
                // The action and id segments are optional, so a bare `/{controller}` falls to the
                // `ActionNotImplemented` default.
                _ = routes.MapRoute(
                    name: "default",
                    template: "{controller}/{action?}/{id?}",
                    defaults: new { controller = "{controller}", action = "ActionNotImplemented", template = "{controller}/{action?}/{id?}" });
                // Any URL not matched above, at any depth, is sent to `Home.Index`, the
                // single-page app entry.
                routes.MapRoute(template: "{*url}",
                    name: "spa-fallback",
                    defaults: new { controller = "Home", action = "Index" });

            });
        }

        /// <summary>
        /// Add MVC service
        /// </summary>
        /// <param name="services">The services to add</param>
        protected virtual void AddMvcService(IServiceCollection services)
        {

            // Endpoint routing is turned off because `UseMvc` with route tables requires it off.
            // `AddApplicationPart` makes the controllers defined in this library's assembly
            // discoverable by the host.
            _ = services.AddMvc(options =>
            {
                options.EnableEndpointRouting = false;
                options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                options.SslPort = _settings.API_SSL_port;
                // When HTTPS redirection is on, MVC also rejects or redirects plain-HTTP requests
                // at the controller level.
                if (_settings.RedirectToHTTPS) options.Filters.Add(new Microsoft.AspNetCore.Mvc.RequireHttpsAttribute());
            }).AddNewtonsoftJson().AddApplicationPart(typeof(WebServiceStarter).Assembly);

            // Controllers and views are registered again with Newtonsoft JSON, so every MVC entry
            // point serializes the same way.
            _ = services.AddControllers().AddNewtonsoftJson();

            _ = services.AddControllersWithViews().AddNewtonsoftJson();
        }

        /// <summary>
        /// Logs the web service startup exceptions.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="errorDescription">The error description.</param>
        protected void LogWebServiceStartupExceptions(Exception ex, string errorDescription)
        {
            // Only the message goes to Error; inner exception and stack trace are logged at Debug.
            _logger?.Error(errorDescription + " [Error:'" + ex.Message + "']");
            if (ex.InnerException != null)
            {
                _logger?.Debug("Inner exception message: " + ex.InnerException.Message);
            }

            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                _logger?.Debug("Stack Trace: " + ex.StackTrace);
            }
        }

        #region Identity service

        /// <summary>
        /// The order matters: identity types first, then the authentication service from the
        /// platform, then JWT options built from its validation parameters, then its user and role
        /// stores.
        /// </summary>
        protected virtual void ConfigureIdentity(IServiceCollection services)
        {
            AddIdentityTypes(services);

            var authService = _platform?.Services.GetService<IAuthenticationService>();

            AddAuthenticationOptions(services, ConfigureTokenValidationParameters(services, authService));

            ConfigureIdentityServices(services, authService);
        }

        /// <summary>
        /// Empty hook that runs at the end of `ConfigureServices`, meant for authorization policies
        /// in subclasses.
        /// </summary>
        protected virtual void ConfigureAuthorization(IServiceCollection services)
        {

        }

        /// <summary>
        /// Gets the web configuration
        /// </summary>
        /// <returns>The web configuration</returns>
        protected virtual WebConfiguration GetWebConfiguration()
        {
            // Returning null makes `Configure` use default static-file options.
            return null;
        }

        #region Authentication

        /// <summary>Setup the JWT services</summary>
        /// <param name="services">The services</param>
        /// <param name="tokenValidationParameters">The token validation  parameter</param>
        protected virtual void AddAuthenticationOptions(IServiceCollection services, TokenValidationParameters tokenValidationParameters)
        {
            // Every default scheme is `Bearer`, so `[Authorize]` without a scheme name
            // authenticates, challenges and signs out with the JWT handler.
            _ = services.AddAuthentication(options =>
            {
                options.DefaultAuthenticateScheme = "Bearer";
                options.DefaultScheme = "Bearer";
                options.DefaultChallengeScheme = "Bearer";
                options.DefaultSignOutScheme = "Bearer";
            }).AddJwtBearer(cfg =>
            {
                // Metadata may be fetched over plain HTTP. `SaveToken` keeps the raw token in the
                // authentication properties after validation.
                cfg.RequireHttpsMetadata = false;
                cfg.SaveToken = true;
                cfg.TokenValidationParameters = tokenValidationParameters;
            });
        }

        /// <summary>Add identity types</summary>
        /// <param name="services">The services</param>
        protected virtual void AddIdentityTypes(IServiceCollection services)
        {
            // The password rules are relaxed, so any password of at least one character is
            // accepted.
            _ = services.AddIdentity<DtoUser, DtoUserRole>(o =>
            {
                o.Password.RequireDigit = false;
                o.Password.RequireLowercase = false;
                o.Password.RequireUppercase = false;
                o.Password.RequireNonAlphanumeric = false;
                o.Password.RequiredLength = 1;
            }).AddDefaultTokenProviders();
        }

        /// <summary>Configure identity services</summary>
        /// <param name="services">The services</param>
        /// <param name="authService">The authentication service instance</param>
        protected virtual void ConfigureIdentityServices(IServiceCollection services, IAuthenticationService authService)
        {
            // The stores come from the authentication service and are registered as shared
            // singletons.
            _ = services.AddSingleton(authService.GetUserStore());
            _ = services.AddSingleton(authService.GetRoleStore());
        }

        /// <summary>
        /// Override point; the default takes the validation parameters unchanged from the
        /// authentication service.
        /// </summary>
        protected virtual TokenValidationParameters ConfigureTokenValidationParameters(IServiceCollection services, IAuthenticationService authService)
        {
            return authService.GetTokenValidationParameters();
        }

        #endregion Authentication

        #endregion Identity service

        #region Swagger

        /// <summary>
        /// Configures the swagger.
        /// </summary>
        /// <param name="services">The services.</param>
        protected virtual void ConfigureSwagger(IServiceCollection services)
        {
            _logger?.Info("Registering the Swagger service ...");

            _ = services.AddSwaggerGen(c =>
            {
                SwaggerDefineDoc(c);

                // The XML comments file is looked up under `LocalPath`. A missing file only logs a
                // warning, and the docs are generated without descriptions.
                if (!String.IsNullOrEmpty(_settings.Swagger.ApiFileName))
                {
                    var apiFile = Path.Combine(_settings.LocalPath, _settings.Swagger.ApiFileName);
                    if (File.Exists(apiFile))
                    {
                        c.IncludeXmlComments(apiFile);
                    }
                    else
                    {
                        _logger.Warn($"Swagger API file '{apiFile}' not found.");
                    }
                }

                // Security is defined before the filters, so document filters see the Bearer
                // scheme already in place.
                SwaggerSetupSecurityDefinitions(c);

                SwaggerSetupFilters(c);

                // Operations are listed sorted by their relative URL path.
                c.OrderActionsBy(api => api.RelativePath);

                // Nested types are given `Outer.Inner` ids, so `Order.Item` and `Invoice.Item` do
                // not clash as two `Item` schemas.
                c.CustomSchemaIds(t => {                    
                    if (t.IsNested) {
                        return t.DeclaringType.Name + "." + t.Name;
                    }

                    return t.Name;
                });
            });

            // Makes schema generation follow Newtonsoft attributes and naming, matching the
            // serializer registered for MVC.
            services.AddSwaggerGenNewtonsoftSupport();

            _logger?.Info("Swagger service is registered");
        }

        /// <summary>Define the swagger document</summary>
        /// <param name="options">The swagger gen options</param>
        protected virtual void SwaggerDefineDoc(SwaggerGenOptions options)
        {
            // The document name `v1` is part of the generated JSON path, so the Swagger
            // `EndPointPath` setting has to point at the JSON for this name.
            options.SwaggerDoc("v1", new OpenApiInfo
            {
                Title = _settings.ProviderApiName,
                Version = _settings.ProviderApiVerStr,
                Description = _settings.ProviderApiDescription,
                TermsOfService = _settings.ProviderTermsOfService,
                Contact = _settings.Swagger.Contact
            });
        }

        /// <summary>Setup the swagger filters</summary>
        /// <param name="options">The options to setup</param>
        protected virtual SwaggerGenOptions SwaggerSetupFilters(SwaggerGenOptions options)
        {
            // Adds the filter that copies `[DefaultValue]` attributes into the schemas.
            options.DocumentFilter<SetDefaultValueFilter>();

            return options;
        }

        /// <summary>Setup the swagger security services</summary>
        /// <param name="options">The security definitions</param>
        protected virtual SwaggerGenOptions SwaggerSetupSecurityDefinitions(SwaggerGenOptions options)
        {
            // With an HTTP `bearer` scheme the Swagger UI adds the `Bearer ` prefix itself, which
            // is why users paste only the token.
            var securityScheme = new OpenApiSecurityScheme()
            {
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
                Description = "Please insert JWT without Bearer into field. Example: \"Authorization: {token}\"",
                Scheme = "Bearer"
            };

            // A global requirement, so every operation in the UI sends the token; the scope list
            // is empty because scopes only apply to OAuth.
            var openApiSecurityRequirement = new OpenApiSecurityRequirement()
            {
                {
                    new OpenApiSecurityScheme()
                    {
                        Reference = new OpenApiReference()
                        {
                            Id = "Bearer",
                            Type = ReferenceType.SecurityScheme
                        }
                    },
                    Array.Empty<string>()
                }
            };

            // The name `Bearer` must equal the reference id used in the requirement above, or the
            // requirement points to nothing.
            options.AddSecurityDefinition("Bearer", securityScheme);
            options.AddSecurityRequirement(openApiSecurityRequirement);

            return options;
        }

        /// <summary>
        /// Enables the swagger middleware.
        /// </summary>
        /// <param name="app">The application.</param>
        protected virtual void EnableSwaggerMiddleware(IApplicationBuilder app)
        {
            _ = app.UseSwagger();

            // The UI loads the JSON from the configured endpoint and labels it with the API name
            // and version.
            _ = app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint(_settings.Swagger.EndPointPath, $"{_settings.ProviderApiName} {_settings.ProviderApiVerStr}");
            });
        }

        #endregion Swagger
    }
}
