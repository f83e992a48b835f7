using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Network.HA
{

    /// <summary>
    /// These are bit flags. ValidateAny is 1, IpDuplicate 2, Ping 4, Mtu 8 and Bandwidth 16. A
    /// combination without its own name is written as comma-separated wire names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [Flags]
    public enum ConnectionValidationType
    {
        /// <summary>
        /// This value is zero and carries no bits, so any flag test against it is always true;
        /// match it by equality instead. It is also the value of an unset field.
        /// </summary>
        [EnumMember(Value = "ValidateAll")] ValidateAll = 0,
        [EnumMember(Value = "ValidateAny")] ValidateAny = 1 << 0,
        [EnumMember(Value = "IpDuplicate")] IpDuplicate = 1 << 1,
        /// <summary>
        /// The wire name is lowercase "ping", unlike the other members.
        /// </summary>
        [EnumMember(Value = "ping")] Ping = 1 << 2,
        [EnumMember(Value = "Mtu")] Mtu = 1 << 3,
        [EnumMember(Value = "Bandwidth")] Bandwidth = 1 << 4,
        /// <summary>
        /// Worked values: AllAvailable = 2|4|8|16 = 30, AnyAvailable = 31, IgnoreBandwidth = 14,
        /// AnyAvailableAndIgnoreDuplicates = 29 and IgnoreDuplicatesAndBandwidth = 12.
        /// </summary>
        [EnumMember(Value = "AllAvailable")] AllAvailable = IpDuplicate | Ping | Mtu | Bandwidth,
        [EnumMember(Value = "AnyAvailable")] AnyAvailable = ValidateAny | IpDuplicate | Ping | Mtu | Bandwidth,
        [EnumMember(Value = "IgnoreBandwidth")] IgnoreBandwidth = IpDuplicate | Ping | Mtu,
        [EnumMember(Value = "AnyAvailableAndIgnoreDuplicates")] AnyAvailableAndIgnoreDuplicates = Ping | Mtu | Bandwidth | ValidateAny,
        [EnumMember(Value = "IgnoreDuplicatesAndBandwidth")] IgnoreDuplicatesAndBandwidth = Ping | Mtu,
    }

    /// <summary>
    /// The explicit numbers keep each state's integer fixed if members move. A new state needs an
    /// unused number, such as 14.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NetworkValidationState
    {
        /// <summary>
        /// Network is valid, success
        /// </summary>
        [EnumMember(Value = "VALID")]
        Valid = 0,
        /// <summary>
        /// Both adapters that selected has same ip address
        /// </summary>
        [EnumMember(Value = "ADAPTERS_HAVE_SAME_IP")]
        AdaptersHaveSameIp = 1,
        /// <summary>
        /// This ip address already in use
        /// </summary>
        [EnumMember(Value = "IP_ALREADY_IN_USE")]
        IpAlreadyInUse = 2,
        /// <summary>
        /// Remote node cannot ping replication networks of current node
        /// </summary>
        [EnumMember(Value = "UNABLE_PING_REPLICATION_NETWORK")]
        UnablePingReplicationNetwork = 3,
        /// <summary>
        /// Remote node cannot ping any of replicator ip
        /// </summary>
        [EnumMember(Value = "UNABLE_PING_ANY_REPLICATION_NETWORK")]
        UnablePingAnyReplicationNetwork = 4,
        /// <summary>
        /// Only one data network is configured
        /// </summary>
        [EnumMember(Value = "ONLY_ONE_DATA_NETWORK_IS_CONFIGURED")]
        OnlyOneDataNetworkIsConfigured = 5,
        /// <summary>
        /// Only one replication network is configured
        /// </summary>
        [EnumMember(Value = "ONLY_ONE_REPLICATION_NETWORK_IS_CONFIGURED")]
        OnlyOneReplicationNetworkIsConfigured = 6,
        /// <summary>
        /// Network connection is unstable. Has lost pings between nodes.
        /// </summary>
        [EnumMember(Value = "UNSTABLE_NETWORK_CONNECTION")]
        UnstableNetworkConnection = 7,
        /// <summary>
        /// Remote node cannot ping any of network ip
        /// </summary>
        [EnumMember(Value = "UNABLE_PING_DATA_NETWORK")]
        UnablePingDataNetwork = 8,
        /// <summary>
        /// The replication network has high latency
        /// </summary>
        [EnumMember(Value = "HIGH_REPLICATION_NETWORK_LATENCY")]
        HighReplicationNetworkLatency = 9,
        /// <summary>
        /// MTU size is not the same for one or more interconnected networks
        /// </summary>
        [EnumMember(Value = "MTU_SIZE_INCONSISTENCY_DETECTED")]
        MtuSizeInconsistencyDetected = 10,
        /// <summary>
        /// Nodes have different ARP record.
        /// Replication Network is Working, but the ARP record is not configured correctly on switches or nodes.
        /// </summary>
        [EnumMember(Value = "NETWORK_MISCONFIGURED")]
        NetworkMisconfigured = 11,
        /// <summary>
        /// Interconnected networks have different bandwidths.
        /// </summary>
        [EnumMember(Value = "DIFFERENT_BANDWIDTHS")]
        DifferentBandwidths = 12,
        /// <summary>
        /// Interconnected networks are in different subnets
        /// </summary>
        [EnumMember(Value = "DIFFERENT_SUBNETS")]
        DifferentSubnets = 13,
    }
}
