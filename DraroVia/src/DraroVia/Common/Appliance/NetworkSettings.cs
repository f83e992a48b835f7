/*
 * Immutable holder for an appliance's network configuration that converts to and from
 * DtoNetworkSettings. The host-name constructor leaves the address fields null. The static-address
 * constructor chains to it, so the host name is trimmed the same way. The DTO constructor copies
 * every field as it is, without trimming. GetDtoObject copies every field back into a new DTO.
 */
using DraroVia.Common.DTO.Appliance;
using System;

namespace DraroVia.Common.Appliance
{
    public class NetworkSettings
    {
        public readonly string HostName;
        public readonly bool EnableDHCP;
        public readonly string IpAddress;
        public readonly string SubnetMask;
        public readonly string DefaultGateway;
        public readonly string DNSServer;

        public NetworkSettings(string hostName, bool enableDhcp = true)
        {
            // Strips carriage returns, line feeds and spaces from both ends, so " host\r\n"
            // becomes "host"; a null hostName throws NullReferenceException here.
            HostName = hostName.Trim('\r','\n',' ');
            EnableDHCP = enableDhcp;
        }

        /// <summary>
        /// Here enableDhcp defaults to false, unlike the first constructor, where it defaults to
        /// true.
        /// </summary>
        public NetworkSettings(string hostName, string ipAddress, string subnetMask, string defaultGateway, string dns, bool enableDhcp = false) : this(hostName, enableDhcp)
        {
            IpAddress = ipAddress;
            SubnetMask = subnetMask;
            DefaultGateway = defaultGateway;
            DNSServer = dns;
        }

        /// <summary>
        /// Takes the host name untrimmed; a null dtoSettings throws NullReferenceException.
        /// </summary>
        public NetworkSettings(DtoNetworkSettings dtoSettings)
        {
            HostName = dtoSettings.HostName;
            EnableDHCP = dtoSettings.EnableDHCP;
            IpAddress = dtoSettings.IpAddress;
            SubnetMask = dtoSettings.SubnetMask;
            DefaultGateway = dtoSettings.DefaultGateway;
            DNSServer = dtoSettings.DNSServer;
        }

        public DtoNetworkSettings GetDtoObject()
        {
            return new DtoNetworkSettings()
            {
                DefaultGateway = DefaultGateway,
                DNSServer = DNSServer,
                EnableDHCP = EnableDHCP,
                HostName = HostName,
                IpAddress = IpAddress,
                SubnetMask = SubnetMask
            };
        }
    }
}
