/*
 * Declares the member-less data-contract types for network adapters, their Rdma support and node
 * adapter settings, which IPartnerNodeClient uses.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Network
{
    [DataContract] public class NetworkAdapter { }
    [DataContract] public class RdmaSupportInfo { }
    [DataContract] public class NodesNetworkAdapterSettings { }
}
