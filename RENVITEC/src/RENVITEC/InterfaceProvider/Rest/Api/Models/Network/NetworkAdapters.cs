using System.Runtime.Serialization;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Network
{
    /// <summary>
    /// Possible network adapter status values.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NetworkAdapterStatus
    {
        /// <summary>
        /// Status cannot be determined
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown,
        /// <summary>
        /// The adapter is enabled  
        /// </summary>
        [EnumMember(Value = "up")]
        Up,
        /// <summary>
        /// The adapter is disabled
        /// </summary>
        [EnumMember(Value = "down")]
        Down,
    }


    /// <summary>
    /// Unassigned is 0, so an adapter with no role set serializes as "unassigned". The wire value
    /// "iscsi" maps to the member ISCSI.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NetworkAdapterRoleType
    {
        /// <summary>
        /// Network adapter not assingned for iSCSI, Sync or GUI purpose
        /// </summary>
        [EnumMember(Value = "unassigned")]
        Unassigned,

        /// <summary>
        /// Network adapter created for iSCSI purpose
        /// </summary>
        [EnumMember(Value = "iscsi")]
        ISCSI,

        /// <summary>
        /// Network adapter created for management purpose
        /// </summary>
        [EnumMember(Value = "management")]
        Management,

        /// <summary>
        /// Network adapter created for Replica(Synchronization) traffic purpose
        /// </summary>
        [EnumMember(Value = "replica")]
        Replica
    }

    /// <summary>
    /// Unknown is 0, so a cable state that was never filled in reads as "unknown" rather than
    /// plugged or unplugged.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NetworkCableState
    {
        /// <summary>
        /// Cable connection status unknown.
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown,

        /// <summary>
        /// The cable is plugged in
        /// </summary>
        [EnumMember(Value = "plugged")]
        Plugged,

        /// <summary>
        /// The cable is unplugged
        /// </summary>
        [EnumMember(Value = "unplugged")]
        Unplugged,
    }
}
