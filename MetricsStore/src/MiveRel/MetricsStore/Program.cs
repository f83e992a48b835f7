namespace MiveRel.MetricsStore;
using global::MetricsStore.Security;
using global::MetricsStore.Utils.Helpers;
using Microsoft.Extensions.Configuration;
using DraroVia;
using DraroVia.Common;
using DraroVia.Common.Authentication;
using DraroVia.Common.Authentication.Identity;
using DraroVia.Common.Authentication.Identity.Stores;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Core;
using DraroVia.Utils.Extensions;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using PlatformRunner = DraroVia.Core.PlatformRunner;
using PlatformAuthenticator = DraroVia.Common.Authentication.PlatformAuthenticator;
using IPlatformAuthenticator = DraroVia.Common.Authentication.IPlatformAuthenticator;
using MetricsStore.InterfaceProvider;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
internal class Program
{
  /// <summary>
  /// The application name.
  /// </summary>
  private const string AppName = "MiveRel.MetricsStore";

  /// <summary>
  /// Logger instance.
  /// </summary>
  private static readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

  /// <summary>
  /// Main entry point of the application.
  /// It directs to the inner method because the
  /// method might be async and main is always sync.
  /// </summary>
  /// <param name="args">Application arguments.</param>
  /// <returns>Exit code.</returns>
  private static int Main(string[] args)
  {
    try {
      // Attach a handler to catch all unhandled exceptions which can arise
      // from not using try-catch or using a .Wait() without a try-catch.
      // At least we can log them into our standard logs.
      AppDomain.CurrentDomain.UnhandledException += CrashHelper.CurrentDomain_UnhandledException;
      // Runs before the platform starts, so a missing settings file ends with exit code 1 and a
      // message on stderr.
      ValidateAppConfig();
      // Otherwise the platform's own result becomes the exit code. DoPlatformConfiguration is
      // called back from inside Run.
      return new PlatformRunner().Run(AppName, args, DoPlatformConfiguration);
    }
    catch (Exception ex) {
      Console.Error.WriteLine($"Failed to start {AppName}. Error ('{ex.Message ?? ""}')");
      return 1;
    }
  }

  // In this method we need to do all work to configure our platform.
  private static void DoPlatformConfiguration(IPlatformConfiguration cfg)
  {
    cfg.BuildVersion = ProductBuildInfo.AssemblyVersion;

    InitializeLog();

    // This configures the interface library to be called from clients.
    // In other words: Starts our REST api and provides an instance of
    //                 the specified service to handle API requests
    cfg.PlatformComponents.Bind<MetricsStoreInterfaceProvider>();

    // This part configures the process authentication components to be used by our platform api
    // -----------------------------
    cfg.RegisterService<IPlatformUserStore>(cfgInst => new UserRuntimeStore());
    cfg.RegisterService<IPlatformAuthenticator>(cfgInst => new PlatformAuthenticator(cfgInst));
    // Certificate settings come from the "Certificates" section of the app config.
    cfg.RegisterService<ISecurityProvider>(cfgInst => new MSSecurityProvider(cfgInst.PlatformParameters.AppConfig.GetObjectOrDefault<CertificatesOptions>("Certificates")));
  }

  /// <summary>
  /// Load and prepare logger.
  /// </summary>
  private static void InitializeLog()
  {
  }

  private static void ConfigureSensitiveDataLogging(params string[] targetNames)
  {
    if (targetNames is not null && targetNames.Length != 0) {

    }
  }

  /// <summary>
  /// Both files are looked up in the application's base directory, not the working directory, and
  /// must exist before startup.
  /// </summary>
  private static void ValidateAppConfig()
  {
    string? directory = AppDomain.CurrentDomain.BaseDirectory;

    if (!File.Exists(Path.Combine(directory, "appsettings.json"))) {
      throw new FileNotFoundException("Could not find appsettings.json!");
    }

    if (!File.Exists(Path.Combine(directory, "appsettings.schema.json"))) {
      throw new FileNotFoundException("Could not find appsettings.schema.json!");
    }

  }
}
