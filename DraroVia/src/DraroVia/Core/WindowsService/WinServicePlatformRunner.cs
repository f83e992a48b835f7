using DraroVia.Common.ComponentModel.Host;

namespace DraroVia.Core.WindowsService
{
    /// <summary>
    /// Runs the platform for a service manager (a systemd unit): no console interaction, stopped by SIGTERM.
    /// </summary>
    public class WinServicePlatformRunner : PlatformRunner
    {
        /// <summary>
        /// Only the host type differs; everything else is inherited from PlatformRunner.
        /// </summary>
        protected override ComponentHostType HostType => ComponentHostType.Service;
    }
}
