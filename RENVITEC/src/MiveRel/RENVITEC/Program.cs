/*
 * Starts the management console, either as a plain process or as a Windows service, and passes the
 * chosen platform runner a configuration callback. The callback first registers certificate
 * parameters, the security provider and the user store. It then builds authorization, two sign-in
 * managers and their token validators, and binds the plugin and REST components. The sign-in
 * managers are joined so that one ISignInManager and one validator collection serve both. Startup
 * failures are printed to the console, which then waits for a key.
 */
using DraroVia.Common.Authentication;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.Identity;
using DraroVia.Common.Authentication.Identity.Stores;
using DraroVia.Common.Configuration;
using LanroLia.Common.SignInManagement;
using DraroVia.Common.Storage;
using DraroVia.Common.Security;
using DraroVia.Core;
using LanroLia.Core.Common.Authorization;
using DraroVia.Core.WindowsService;
using LanroLia.Platform.InterfaceProvider.RENVITECManagement;
using System;
using AccountsController = AccountProvidersManagement.AccountsController;
using System.Diagnostics;
using System.Threading;
using AccountProvider;
using AggregatedSignInManage;
using Authentication.CommonAccountProviders;
using Authentication.Orchestration;
using Microsoft.Extensions.Configuration;
using Miverel.LanroLia.Common.Security.Plugin;
using DraroVia.Common.Storage.JsonStorage;
using LanroLia.Platform.Plugin.RENVITECManagement;
using LanroLia.Platform.Plugin.RENVITECManagement.Security;
using LanroLia.Platform.Plugin.RENVITECManagement.UserManagement.UserManagementConfiguration;
using DraroVia.Core.Services;
using SignInManagement;
using TokenAuthentication;
using TokenManagement.CertificateBasedTokenManager;
using TokenManagement;
using Authentication;

namespace MiveRel.RENVITEC
{
	class DebugUtils
	{
		public static readonly string WaitDebuggerOption = "--wait-debugger";
		public static readonly TimeSpan WaitDebuggerAttachDelay = TimeSpan.FromMilliseconds(500.0);

		/// <summary>
		/// Conditional("DEBUG") removes calls to this method from release builds, so
		/// --wait-debugger does nothing there.
		/// </summary>
		[Conditional("DEBUG")]
		public static void WaitDebuggerIfRequested(string[] cmdArgs)
		{
			// The match is exact and case-sensitive. When it matches, the loop below checks every
			// 500 ms and has no timeout, so startup blocks until a debugger attaches.
			if (Array.Exists(cmdArgs, x => x == WaitDebuggerOption))
			{
				while (!Debugger.IsAttached)
				{
					Thread.Sleep(WaitDebuggerAttachDelay);
				}
			}
		}
	}

	class Program
	{
		private const string AppName = "Miverel.LanroLia.RENVITEC";
		private const string ServiceName = "miverel-san-and-nas-console.service";
		private const string RunAsServiceParameter = "--as-service";

		static void Main(string[] args)
		{
			try
			{
				DebugUtils.WaitDebuggerIfRequested(args);
				DraroVia.Core.IPlatformRunner platformRunner;

				// If any argument equals --as-service, the Windows service runner is used.
				// Otherwise the plain PlatformRunner is used.
				if (!Array.Exists(args, x =>
				{
					return x == RunAsServiceParameter;
				}))
				{
					platformRunner = new DraroVia.Core.PlatformRunner();
				}
				else
				{
					platformRunner = new DraroVia.Core.WindowsService.WinServicePlatformRunner();
				}

				// DoPlatformConfiguration is passed as a callback, so the runner decides when the
				// services get registered.
				platformRunner.Run(Program.AppName,
					Program.ServiceName,
					args,
					DoPlatformConfiguration);
			}
			catch (UnauthorizedAccessException e) when (e.InnerException is IOException)
			{
				// This handler is chosen only when an UnauthorizedAccessException wraps an
				// IOException. The code treats that case as a second instance. All other
				// exceptions go to the general handler below.
				Console.WriteLine(AppDomain.CurrentDomain.FriendlyName +
					" is already running as service!");
				Console.WriteLine("Only one instance of '" +
					AppDomain.CurrentDomain.FriendlyName + "' is allowed.");
				// Waits for a key so the message stays visible before Main returns.
				Console.ReadKey();
			}
			catch (Exception err)
			{
				// A null message or stack trace is replaced with fallback text, and only the
				// message of the first inner exception is shown.
				Console.WriteLine("Failed to start RENVITEC management service. Error ('"
					+ (err.Message != null ? err.Message : ("unknown error")) + "')");
				Console.WriteLine(err.StackTrace != null ? err.StackTrace : "");
				Console.WriteLine("->>");
				Console.WriteLine("Inner EX : " +
					(err.InnerException?.Message ?? "none"));
				Console.ReadKey();
			}
		}

		private static void DoPlatformConfiguration(IPlatformConfiguration cfg)
		{
			cfg.BuildVersion = LanroLia.ProductBuildInfo.AssemblyVersion;

			// One instance serves two uses: it is registered as a service and also passed to
			// SecurityProviderFactory, so both see the same values.
			SSLCertificateParameters certificateParameters =
					new SSLCertificateParameters
					{
						CommonName = "MiveRel RENVITEC Local CA",
						StateOrProvinceName = "Massachusetts",
						CountryName = "US",
						EmailAddress = "noreply@mail.example",
						OrganizationName = "MiveRel Software Inc",
						OrganizationalUnitName = "MiveRel Software Inc"
					};

			// The factory ignores its argument and returns the captured instance every time.
			cfg.RegisterService<SSLCertificateParameters>
				(cfgInst => certificateParameters);

			cfg.RegisterService<ISecurityProvider>(platformCfg =>
			{
				return new SecurityProviderFactory(certificateParameters).Create();
			});

			cfg.RegisterService<IPlatformUserStore>(cfgInst =>
			{
				return new UserRuntimeStore();
			});

			// RegisterAuthorizationServices fetches ISecurityProvider with GetServiceInstance, so
			// it has to run after that service is registered above.
			RegisterAuthorizationServices(cfg);

			cfg.PlatformComponents.Bind<RENVITECManagerPlugin>();
			cfg.PlatformComponents.Bind<RENVITECManagmentRestProvider>();
		}

		private static void RegisterAuthorizationServices(IPlatformConfiguration cfg)
		{
			var persistStorage = cfg.GetServiceInstance<IPersistStorage>();
			var securityProvider = cfg.GetServiceInstance<ISecurityProvider>();

			// One HostDataProvider instance is shared by user management and the sign-in manager.
			IHostDataProvider hostDataProvider = new HostDataProvider();

			// The builder supplies both the AccessControlProvider for authorization and the
			// AccountsController that every sign-in path below uses.
			var usersManagementBuilder = UserManagementBuilder.CreateInstance
				(cfg.PlatformParameters.AppConfig, persistStorage, hostDataProvider);

			var authorizationProvider = new Authorization.RoleBasedAccessControlProvider.RBACAuthProviderFactory
				(usersManagementBuilder.AccessControlProvider).Create();

			// The already built provider is captured, so the registered service and the provider
			// inside the sign-in manager are the same object.
			cfg.RegisterService<IAuthorizationProvider>
				(o => authorizationProvider);

			var signInManager = CreateSignInManager(securityProvider,
				usersManagementBuilder.AccountsController, authorizationProvider, hostDataProvider,
				cfg.PlatformParameters.AppConfig);

			cfg.RegisterService<IUserDataProvider<DtoUserIdentity>>
				(u => new UserDataProviderAdapter(usersManagementBuilder.AccountsController));

			var certificateBasedSignInManager = CreateCertificateBasedSignInManager(
				securityProvider, usersManagementBuilder.AccountsController);

            // The validators are taken from the two managers in a fixed order: the primary sign-in
            // manager first, then the certificate one.
            var tokenValidators = CreateTokenValidator(
                signInManager, certificateBasedSignInManager);

            // Sign-in requests go through this aggregate, which wraps the two managers in the same
            // order as the validators.
            var aggregatedSignInManager = new AggregatedSignInManager(new[]
			{
				signInManager, certificateBasedSignInManager
			});

			cfg.RegisterService<ISignInManager>(v => aggregatedSignInManager);
			cfg.RegisterService<ITokenValidatorsCollection>(w => tokenValidators);
		}

        private static ITokenValidatorsCollection CreateTokenValidator(
            ISignInManager signInManager,
            ISignInManager certificateBasedSignInManager)
        {
            var primaryValidator = signInManager.TokenValidator;
            var additionalValidator = certificateBasedSignInManager.TokenValidator;
            // Wraps each manager's TokenValidator property into one collection.
            var result = new CommonTokenValidatorsAdapter(new []{primaryValidator, additionalValidator})  ;

            return result;
        }

        private static ISignInManager CreateCertificateBasedSignInManager(ISecurityProvider securityProvider, IUserDataProvider userDataProvider)
		{
			// Issues and checks tokens using only the security provider. The AccountsController is
			// passed in as its IUserDataProvider.
			var tokenManager = new CertificateBasedTokenManagerFactory(securityProvider).Create();
			var signInManager = new SignInManagement.CertificateBasedSignInManager.CertificateBasedSignInManager(tokenManager, userDataProvider);
			return signInManager;
		}

		private static ISignInManager CreateSignInManager(
			ISecurityProvider securityProvider,
			AccountsController accountsController,
			IAuthorization authorization,
			IHostDataProvider hostDataProvider,
			IConfigurationRoot config)
		{
			// Both authentication paths are built on the same AccountsController: the common
			// account provider and the token authenticator. The orchestrator then combines them.
			var authenticationCommonProvider = new CommonAuthenticationProviderFactory(
				accountsController).Create();

			var tokenAuthProvider = new TokenAuthenticator(accountsController, securityProvider);

			var authenticationOrchestrator =
				new AuthenticationOrchestrator(authenticationCommonProvider, tokenAuthProvider);

			// The factory adds authorization, host data and app configuration on top of the
			// orchestrator.
			var signInManager = new SignInManagerFactory(
				authenticationOrchestrator, authorization, hostDataProvider, config)
				.Create();

			return signInManager;
		}
	}
}
