using NLog;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Utils;
using System;

namespace DraroVia.Core
{
    /// <summary>
    /// Entry point for hosting the platform in a process. Implementations return a
    /// PlatformExitCodes value; the short overload may turn the long overload's second-instance
    /// refusal into an exit code.
    /// </summary>
    public interface IPlatformRunner
    {
        /// <summary>
        /// Runs the specified service within an application.
        /// Reuses loading configuration, initializing services, locking, gracefully exiting, and cleanup of all the components and libraries used by the controller.
        /// </summary>
        /// <param name="appName">Specifies the application name (i.e. 'daemon' or 'platform').</param>
        /// <param name="cmdArgs">Passed command-line arguments.</param>
        /// <returns><see cref="PlatformExitCodes"/> as int</returns>
        int Run(string appName, string[] cmdArgs = null, Action<IPlatformConfiguration> runCfgAction = null);

        /// <summary>
        /// Runs the application as the named service; a second instance is refused with <see cref="UnauthorizedAccessException"/>.
        /// </summary>
        int Run(string appName, string serviceName, string[] cmdArgs, Action<IPlatformConfiguration> runCfgAction);
    }
}
