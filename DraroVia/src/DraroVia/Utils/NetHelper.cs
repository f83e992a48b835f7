using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DraroVia.Utils
{
    public static class NetHelper
    {
        /// <summary>
        /// IP properties of the network interfaces that are up, loopback excluded.
        /// </summary>
        public static List<IPInterfaceProperties> GetIpInterfaces()
        {
            // Interfaces that are down, and the loopback, are skipped. Tunnels and virtual
            // adapters that are up are kept.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(i => i.GetIPProperties())
                .ToList();
        }

        /// <summary>
        /// IPv4 addresses of the interfaces that are up, loopback excluded.
        /// </summary>
        public static IEnumerable<string> GetIPAddresses()
        {
            return GetIpInterfaces()
                .SelectMany(p => p.UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                .Select(a => a.ToString())
                .ToList();
        }
    }
}
