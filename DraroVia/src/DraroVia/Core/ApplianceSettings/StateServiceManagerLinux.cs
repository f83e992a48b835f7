/*
 * Restarts a systemd unit through systemctl; with no name given, the entry assembly name with dots
 * removed is used, so 'Foo.Daemon' becomes 'FooDaemon.service'.
 */
using System.Reflection;
using DraroVia.Common.Log;
using DraroVia.Utils;

namespace DraroVia.Core.ApplianceSettings
{
    internal class StateServiceManagerLinux : IStateServiceManager
    {
        public void RestartService(string serviceName = null)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                serviceName = Assembly.GetEntryAssembly().GetName().Name.Replace(".", "") + ".service";
            }

            try
            {
                // Exit code 143 (128 plus SIGTERM's 15) is swallowed; every other failure
                // propagates.
                ShellHelper.ExecuteCommand("systemctl", "restart", serviceName);
            }
            catch (ShellCommandException e) when (e.Command.ExitCode == 143)
            {
                // Just ignore. Service was stopped by 'systemctl' command.
            }
        }
    }
}
