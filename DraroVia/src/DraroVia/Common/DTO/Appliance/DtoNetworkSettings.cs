/*
 * Holds a host's network configuration as strings plus a DHCP flag. The parameterless constructor
 * leaves every string null and DHCP false, while the other constructor fills every property.
 */
using DraroVia.DTO;

namespace DraroVia.Common.DTO.Appliance
{
    public class DtoNetworkSettings: DtoBase
    {
        public string HostName { get; set; }

        public string DefaultGateway { get; set; }

        public string IpAddress { get; set; }

        public string DNSServer { get; set; }

        public string SubnetMask { get; set; }

        public bool EnableDHCP { get; set; }

        public DtoNetworkSettings()
        {

        }

        /// <summary>
        /// Parameters come in the order host, IP, mask, gateway, DNS, DHCP, which differs from the
        /// property order, so check positional calls.
        /// </summary>
        public DtoNetworkSettings(string hostName, string ip, string mask, string gatewayIp, string dnsIp, bool enabledDhcp)
        {
            this.HostName = hostName;
            this.DefaultGateway = gatewayIp;
            this.IpAddress = ip;
            this.DNSServer = dnsIp;
            this.SubnetMask = mask;
            this.EnableDHCP = enabledDhcp;
        }
    }
}
