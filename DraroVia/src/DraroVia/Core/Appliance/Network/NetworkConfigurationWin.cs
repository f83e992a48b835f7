/*
 * Reports the Windows host's network settings and rejects changes: the settings hold only the host
 * name, read once when the object is created, and both updating and folder sharing throw
 * PlatformNotSupportedException.
 */
using System;
using System.Net;
using DraroVia.Common.Appliance;

namespace DraroVia.Core.Appliance.Network
{
    /// <summary>
    /// Network settings of a Windows host: read only.
    /// </summary>
    internal class NetworkConfigurationWin : INetworkConfiguration
    {
        public NetworkSettings ApplianceSettings { get; } = new NetworkSettings(Dns.GetHostName());

        public void Update(NetworkSettings networkSettings) =>
            throw new PlatformNotSupportedException("Changing network settings is supported on Linux appliances only.");

        public void ShareFolder(string shareName, string folderPath, string username, string password) =>
            throw new PlatformNotSupportedException("Sharing folders is supported on Linux appliances only.");
    }
}
