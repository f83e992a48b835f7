using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq;
using System.Threading;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Utils;
using DraroVia.Common.Appliance;
using System.IO;
using DraroVia.Utils.Linux;
using NLog;


namespace DraroVia.Core.Appliance.Network
{
    internal class NetworkConfigurationLinux : INetworkConfiguration
    {
        private const string IP_ZERO_CONFIG = "169.254.";

        private const uint TIME_OUT_BEFORE_NEXT_IP_CHECK = 30;

        /// <summary>
        /// Static, so each constructor call overwrites it for every instance. 'eth0' lasts only
        /// until the first constructor runs, even when both lookups yield an empty string, which
        /// makes Update throw.
        /// </summary>
        protected static string s_defInterfaceName = "eth0";

        public NetworkConfigurationLinux()
        {
            // Lists the default route, keeps the 'dev <name>' part and strips 'dev ', so a line
            // like 'default via <gateway> dev ens33 proto dhcp' yields 'ens33'.
            s_defInterfaceName = ShellHelper.ExecuteBashCommand("ip route show to default | grep -Eo 'dev\\s*[[:alnum:]]+' | sed 's/dev\\s//g'").Output.Trim();

            if (string.IsNullOrEmpty(s_defInterfaceName))
            {
                // Used when no default route gives a name: takes the first column of the first
                // ifconfig line containing 'HWaddr', the first interface printed with a hardware
                // address in that output format.
                s_defInterfaceName = ShellHelper.ExecuteBashCommand("ifconfig -a | grep -m 1 HWaddr | awk '{print $1}'").Output.Trim();
            }

            if (string.IsNullOrEmpty(s_defInterfaceName))
            {
                _logger.Warn("Default interface name is empty");
            }

            // ApplianceSettings is a snapshot taken here and again at the end of a completed
            // Update; it does not follow changes made elsewhere.
            UpdateNetworkSettings();
        }

        public NetworkSettings ApplianceSettings { get; private set; }

        private void UpdateNetworkSettings()
        {
            _logger.Trace("Get appliance network settings...");
            ApplianceSettings = GetApplianceNetworkSettings();
        }

        private NetworkSettings GetApplianceNetworkSettings()
        {
            string hostName = string.Empty;

            // Get network information
            List<IPInterfaceProperties> ipInterfaces = NetHelper.GetIpInterfaces();

            // One entry per IPv4, non-loopback unicast address across all interfaces; an empty
            // list leaves every field below null.
            List<NetworkSettings> interfacesInfo = GetNetworksProperties(ipInterfaces);

            NetworkSettings networkSettings = interfacesInfo?.Find(x => !x.IpAddress.Equals("172.0.0.1"));
            string ipAddress = networkSettings?.IpAddress;
            string networkMask = networkSettings?.SubnetMask;
            string defaultGateway = networkSettings?.DefaultGateway;
            string DNSServer = networkSettings?.DNSServer;

            // Read without trimming, so a trailing line break in the file becomes part of the host
            // name.
            hostName = File.ReadAllText("/etc/hostname");

            _logger.Trace("HostName: " + hostName);

            // Full settings come back when either the address or the mask is present. The result
            // carries only the host name when both are null or empty. For example, no IPv4 entry
            // means both are null, so NetworkSettings(hostName) is returned.
            if (!(string.IsNullOrEmpty(ipAddress) && string.IsNullOrEmpty(networkMask)))
            {
                return new NetworkSettings(hostName, ipAddress, networkMask, defaultGateway, DNSServer);
            }

            return new NetworkSettings(hostName);
        }


        /// <summary>
        /// Validation runs before any file write or command, so bad input throws
        /// InvalidOperationException and leaves the system as it was. Address and mask may be empty
        /// only with DHCP enabled; gateway and DNS are always optional. Steps already done are not
        /// undone if a later step throws.
        /// </summary>
        public void Update(NetworkSettings networkSettings)
        {
            _logger.Trace("Validating network setting...");

            if (networkSettings == null)
            {
                throw new ArgumentNullException(nameof(networkSettings));
            }

            // Checked first because both the interfaces file and the flush command embed this
            // name.
            ValidateDefaultInterfaceName();

            ValidateHostName(networkSettings.HostName);
            ValidateIpAddress(networkSettings.IpAddress, "IpAddress", networkSettings.EnableDHCP);
            ValidateIpAddress(networkSettings.SubnetMask, "SubnetMask", networkSettings.EnableDHCP);
            ValidateIpAddress(networkSettings.DefaultGateway, "DefaultGateway", true);
            ValidateIpAddress(networkSettings.DNSServer, "DNSServer", true);

            // The file must hold the new settings before ApplyNetworkSettings restarts networking,
            // which reads it. A failed write rethrows and stops Update here. Host file failures
            // are only logged and do not stop the restart.
            _logger.Trace("Write network setting to file...");
            WriteNetworkSettingsToFile(networkSettings);
            _logger.Trace("Apply New HostName...");
            ApplyNewHostName(networkSettings.HostName);
            _logger.Trace("Edit Hosts Files...");
            EditHostsFiles(networkSettings.HostName);
            _logger.Trace("Apply Network Settings...");
            ApplyNetworkSettings(networkSettings);

            // Reloaded so ApplianceSettings shows what the system reports after the restart; if an
            // earlier step throws, the previous snapshot stays.
            UpdateNetworkSettings();
        }

        public void ShareFolder(string shareName, string folderPath, string username, string password)
        {
            OsServices.ShareFolder(shareName, folderPath, username, password);
        }

        /// <summary>
        /// Overwrites the whole file with a loopback stanza plus one stanza for the default
        /// interface. With DHCP on, that stanza is 'inet dhcp'. Otherwise it is 'inet static' with
        /// address and netmask lines, plus gateway and dns-nameservers lines only when those values
        /// are non-empty.
        /// </summary>
        private void WriteNetworkSettingsToFile(NetworkSettings networkSettings)
        {
            if (networkSettings == null)
            {
                throw new ArgumentNullException("NetworkSettings is null");
            }

            try
            {
                _logger.Info("Start rewrite file /etc/network/interfaces");
                string filepath = "/etc/network/interfaces";

                // A failed backup is only logged; the rewrite still goes ahead.
                TryCreateBackupFile(filepath);

                using (StreamWriter file = File.CreateText(filepath))
                {
                    if (networkSettings.EnableDHCP)
                    {
                        file.Write("#This file describes the network interfaces available on your system" +
                            "and how to activate them. For more information, see interfaces(5).\n");
                        file.Write("#The loopback network interface\n");
                        file.Write("auto lo\n");
                        file.Write("iface lo inet loopback\n");
                        file.Write("#Default network\n");
                        file.Write("auto " + s_defInterfaceName + "\n");
                        file.Write("iface " + s_defInterfaceName + " inet dhcp\n");
                    }
                    else
                    {
                        file.Write("#This file describes the network interfaces available on your system" +
                            "and how to activate them. For more information, see interfaces(5).\n");
                        file.Write("#The loopback network interface\n");
                        file.Write("auto lo\n");
                        file.Write("iface lo inet loopback\n");
                        file.Write("#Default network\n");
                        file.Write("auto " + s_defInterfaceName + "\n");

                        file.Write("iface " + s_defInterfaceName + " inet static\n");

                        file.Write("address " + networkSettings.IpAddress + "\n");
                        file.Write("netmask " + networkSettings.SubnetMask + "\n");
                        if (!string.IsNullOrEmpty(networkSettings.DefaultGateway))
                        {
                            file.Write("gateway " + networkSettings.DefaultGateway + "\n");
                        }

                        if (!string.IsNullOrEmpty(networkSettings.DNSServer))
                        {
                            file.Write("dns-nameservers " + networkSettings.DNSServer + "\n");
                        }
                    }
                    file.Close();
                    _logger.Info("Rewrite file /etc/network/interfaces was successful");
                }
            }
            catch (Exception e)
            {
                _logger.Error("Rewrite file /etc/network/interfaces was failed. Error: " + e.Message);
                throw;
            }
        }

        private void ApplyNetworkSettings(NetworkSettings networkSettings)
        {
            if (networkSettings == null)
            {
                throw new ArgumentNullException("NetworkSettings is null");
            }

            try
            {
                // Removing every address from the interface first means addresses from the
                // previous configuration do not stay next to the new ones once networking restarts
                // from the rewritten file.
                ShellHelper.ExecuteCommand("ip addr flush dev", s_defInterfaceName);
                ShellHelper.ExecuteCommand("/etc/init.d/networking restart");
            }
            catch (Exception e)
            {
                _logger.Error("Apply network settings was failed " + e.Message);
                throw;
            }
        }

        private void ApplyNewHostName(string hostName)
        {
            // Changes the running host name at once; the /etc/hostname rewrite that follows keeps
            // it across reboots.
            ShellHelper.ExecuteCommand("hostname", new string[] { hostName });
        }

        /// <summary>
        /// Each file has its own try block, and a failure there is logged and swallowed. So a
        /// failed /etc/hostname write neither blocks the /etc/hosts edit nor the later network
        /// restart.
        /// </summary>
        private void EditHostsFiles(string hostName)
        {
            // Edit /etc/hostname            
            try
            {
                _logger.Info("Start rewriting file /etc/hostname");
                var hostNameFile = "/etc/hostname";
                TryCreateBackupFile(hostNameFile);
                File.WriteAllText(hostNameFile, hostName);
                _logger.Info("Rewrite file /etc/hostname was successful");
            }
            catch (Exception e)
            {
                _logger.Error("Rewrite file /etc/hostname was failed. Error: " + e.Message);
            }


            // Edit /etc/hosts
            try
            {
                _logger.Info("Start rewriting file /etc/hosts");
                var hostsFile = "/etc/hosts";

                TryCreateBackupFile(hostsFile);

                ShellHelper.ExecuteCommand("sed -i", "s/^127.0.1.1.*/127.0.1.1       " + hostName + "/", hostsFile);

                _logger.Info("Rewrite file /etc/hosts was successful");
            }
            catch (Exception e)
            {
                _logger.Error("Rewrite file /etc/hosts was failed. Error: " + e.Message);
            }
        }

        private void TryCreateBackupFile(string fileName)
        {
            try
            {
                File.Copy(fileName, fileName + ".backup", true);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Try to create backup file was failed [file: \'{0}\']", fileName);
            }
        }

        /// <summary>
        /// An interface with two IPv4 addresses yields two entries that share its gateway and DNS
        /// values.
        /// </summary>
        private List<NetworkSettings> GetNetworksProperties(IEnumerable<IPInterfaceProperties> ipInterfaces)
        {
            List<NetworkSettings> interfaces = new List<NetworkSettings>();

            foreach (var ipInterface in ipInterfaces)
            {
                foreach (var unicastAddress in ipInterface.UnicastAddresses)
                {
                    if (unicastAddress.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }
                    if (IPAddress.IsLoopback(unicastAddress.Address))
                    {
                        continue;
                    }

                    var ip = unicastAddress?.Address;

                    if (ip == null)
                    {
                        continue;
                    }

                    var ipAddress = ip.ToString();
                    var defaultGateway = GetDefaultGateway(ipInterface)?.Address?.ToString();
                    var defaultDns = GetDefaultDns(ipInterface);
                    // IPv4Mask gives the mask in dotted form, e.g. a /24 prefix becomes
                    // 255.255.255.0.
                    var subnetMask = unicastAddress.IPv4Mask.ToString();
                    interfaces.Add(new NetworkSettings("host name", ipAddress, subnetMask, defaultGateway, defaultDns));
                }
            }
            return interfaces;
        }

        private GatewayIPAddressInformation GetDefaultGateway(IPInterfaceProperties properties)
        {
            // First IPv4 gateway of the interface, or null when there is none; the caller's
            // null-conditional chain then gives a null gateway string.
            return properties?.GatewayAddresses?.FirstOrDefault((p) => p.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        private string GetDefaultDns(IPInterfaceProperties properties)
        {
            if (properties == null)
                return "";
            // Returns the first IPv4 DNS server as text, null when the interface lists none, and
            // an empty string only when no properties were given.
            return properties?.DnsAddresses?.FirstOrDefault(p => p.AddressFamily == AddressFamily.InterNetwork)?.ToString();
        }

        private string WaitForValidIpAddress(uint secondsBeforeNextIpCheck, string zeroConfigNetworkStartsWith)
        {
            _logger.Info("Checking Setup VM current IP address...");

            string ipAddress = OpenSSLHelper.IPAddress;

            while (string.IsNullOrEmpty(ipAddress) || ipAddress.StartsWith(zeroConfigNetworkStartsWith))
            {
                if (!string.IsNullOrEmpty(ipAddress) && ipAddress.StartsWith(zeroConfigNetworkStartsWith))
                {
                    _logger.Info("Setup VM IP address is from Zero Config (Bonjour) pool. Can't use it.");
                }

                _logger.Info($"Correct Setup VM IP address is not available yet. Waiting for IP ({secondsBeforeNextIpCheck} seconds)...");
                Thread.Sleep(TimeSpan.FromSeconds(secondsBeforeNextIpCheck));
                ipAddress = OpenSSLHelper.IPAddress;
                _logger.Info("Setup VM current IP address is: " + ipAddress);
            }

            return ipAddress;
        }

        private static void ValidateDefaultInterfaceName()
        {
            if (string.IsNullOrEmpty(s_defInterfaceName))
            {
                throw new InvalidOperationException("Default interface name is empty.");
            }
        }

        private static void ValidateHostName(string hostName)
        {
            // Uri.CheckHostName returns Unknown for null, empty or malformed names such as one
            // containing a space; DNS names and IPv4 or IPv6 literals pass.
            if (Uri.CheckHostName(hostName) == UriHostNameType.Unknown)
            {
                throw new InvalidOperationException("The specified HostName '" + hostName + "' is invalid.");
            }
        }

        private static void ValidateIpAddress(string ipAddress, string paramName, bool canBeEmpty = false)
        {
            if (canBeEmpty && string.IsNullOrEmpty(ipAddress))
            {
                return; // emptyness is OK if allowed
            }
            // Null or empty fails here unless canBeEmpty is set. TryParse also accepts IPv6 and
            // short IPv4 forms, e.g. '10' parses as 0.0.0.10.
            if (!IPAddress.TryParse(ipAddress, out _))
            {
                throw new InvalidOperationException($"The specified {paramName} '{ipAddress}' is invalid.");
            }
        }

        /// <summary>
        /// Static initializers run before the constructor, so the constructor's warning can already
        /// use this logger.
        /// </summary>
        private static readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
    }
}
