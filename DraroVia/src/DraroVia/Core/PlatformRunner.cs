/*
 * Hosts the platform singleton for one process. It takes a lock file named after the application,
 * initializes the platform, runs it, then shuts it down and flushes NLog. SIGINT and SIGTERM are
 * intercepted and ask the platform to stop instead of ending the process, so Shutdown and the
 * flush still happen. The convenience overload turns a held lock into the AlreadyRunning exit
 * code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DraroVia.Common.ComponentModel.Host;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Utils;

namespace DraroVia.Core
{
    /// <summary>
    /// Runs the platform in a console until SIGINT/SIGTERM; one instance per application.
    /// </summary>
    public class PlatformRunner : IPlatformRunner
    {
        /// <summary>
        /// With console hosting, the running notice and the already-running message also go to the
        /// console; a derived host can override this.
        /// </summary>
        protected virtual ComponentHostType HostType => ComponentHostType.Console;

        /// <returns><see cref="PlatformExitCodes"/>; <see cref="PlatformExitCodes.AlreadyRunning"/> if an instance of <paramref name="appName"/> runs.</returns>
        public int Run(string appName, string[] cmdArgs = null, Action<IPlatformConfiguration> runCfgAction = null)
        {
            try
            {
                // A held lock arrives as UnauthorizedAccessException wrapping the IOException from
                // AcquireInstanceLock. The filter below maps only that case to AlreadyRunning and
                // lets other access errors propagate.
                return Run(appName, null, cmdArgs, runCfgAction);
            }
            catch (UnauthorizedAccessException e) when (e.InnerException is IOException)
            {
                PlatformLogManager.GetDefaultLogger().Error(e.Message);
                if (HostType == ComponentHostType.Console)
                    Console.Error.WriteLine(e.Message);
                return PlatformExitCodes.AlreadyRunning;
            }
        }

        /// <exception cref="UnauthorizedAccessException">An instance of <paramref name="appName"/> is already running.</exception>
        public int Run(string appName, string serviceName, string[] cmdArgs, Action<IPlatformConfiguration> runCfgAction)
        {
            // Taken before anything else and held by the using declaration until Run returns, so a
            // second process with the same appName fails before the platform is touched.
            using var instanceLock = AcquireInstanceLock(appName);
            var platform = Singleton<PlatformService>.Instance;
            platform.Name = appName;
            // Both registrations last for the whole run; disposal at method exit removes the
            // handlers.
            using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnStopSignal);
            using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnStopSignal);
            try
            {
                platform.Initialize(cmdArgs, runCfgAction);
            }
            catch (Exception e)
            {
                // Shutdown runs even after a failed Initialize, and the flush gets the error to
                // the log targets before the exit code is returned.
                PlatformLogManager.GetDefaultLogger().Error(e, "Failed to initialize '{0}': {1}", appName, e.Message);
                platform.Shutdown();
                NLog.LogManager.Flush();
                return PlatformExitCodes.InitializationFailed;
            }

            if (serviceName != null)
                PlatformLogManager.GetDefaultLogger().Info("'{0}' runs as service '{1}'", appName, serviceName);
            if (HostType == ComponentHostType.Console)
                Console.WriteLine($"'{appName}' is running. Press Ctrl+C to stop.");
            // After platform.Run returns, shutdown and then the log flush follow.
            platform.Run();
            platform.Shutdown();
            NLog.LogManager.Flush();
            return PlatformExitCodes.Success;
        }

        private static void OnStopSignal(PosixSignalContext context)
        {
            // Cancel = true suppresses the runtime's default handling, which would end the
            // process, so Run can reach its shutdown path.
            context.Cancel = true;
            Singleton<PlatformService>.Instance.Stop();
        }

        /// <summary>
        /// Locks '{temp}/{appName}.lock' for the lifetime of the run; the lock is released by the OS when the process ends.
        /// </summary>
        private static FileStream AcquireInstanceLock(string appName)
        {
            var path = Path.Combine(Path.GetTempPath(), appName + ".lock");
            try
            {
                var lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                // Truncated and refilled with the current process id on each start; leaveOpen
                // keeps the locked stream open after the writer is flushed and disposed.
                lockFile.SetLength(0);
                using (var writer = new StreamWriter(lockFile, leaveOpen: true))
                    writer.Write(System.Environment.ProcessId);
                return lockFile;
            }
            catch (IOException e)
            {
                throw new UnauthorizedAccessException($"'{appName}' is already running: only one instance is allowed.", e);
            }
        }
    }
}
