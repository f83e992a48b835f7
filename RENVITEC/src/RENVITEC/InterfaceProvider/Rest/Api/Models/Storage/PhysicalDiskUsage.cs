using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    /// <summary>
    /// The JSON strings are the lower-case EnumMember values, for example "ssd", not the member
    /// names.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MediaType
    {
        /// <summary>
        /// Solid-state hardware
        /// </summary>
        [EnumMember(Value = "ssd")]
        SSD,

        /// <summary>
        /// Hard disk hardware
        /// </summary>
        [EnumMember(Value = "hdd")]
        HDD
    }

    /// <summary>
    /// The EnumMember strings are the wire format: changing one breaks clients, while renaming a
    /// member does not.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]

    public enum PhysicalDiskState
    {

        /// <summary>
        ///This drive is an online drive in use by the array.
        /// </summary>
        [EnumMember(Value = "online")]
        Online,

        /// <summary>
        /// Free for use
        /// </summary>
        [EnumMember(Value = "ready")]
        Ready,

        /// <summary>
        /// Can't count it for use
        /// </summary>
        [EnumMember(Value = "failed")]
        Failed,

        /// <summary>
        /// The disk has been removed from a RAID array or storage pool.
        /// </summary>    
        [EnumMember(Value = "offline")]
        Offline,

        /// <summary>
        /// Drive were replaced/Connection broken
        /// </summary>
        [EnumMember(Value = "missing")]
        Missing,

        [EnumMember(Value = "rw_rotected")]
        RWProtected,

        /// <summary>
        /// Volume using it
        /// </summary>
        [EnumMember(Value = "inUse")]
        InUse,

        /// <summary>
        /// Disk not free for use when create RAID/Pool
        /// </summary>
        [EnumMember(Value = "reserved")]
        Reserved,

        /// <summary>
        /// RAID is degradted
        /// </summary>
        [EnumMember(Value = "degraded")]
        Degraded
    }
}
