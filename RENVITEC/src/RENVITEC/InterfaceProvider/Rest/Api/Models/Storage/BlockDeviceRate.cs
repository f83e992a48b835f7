/*
 * Storage enums for cache mode, block size and disk actions, each carried in JSON as a string by
 * the string enum converter.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.Serialization;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Attributes;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CacheModeEnum
    {
        [EnumMember(Value = "none")] NONE,
        [EnumMember(Value = "wb")] WB,
        [EnumMember(Value = "wt")] WT
    }

    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(BlockSizeEnum.Size512)]
    public enum BlockSizeEnum
    {
        /// <summary>
        /// These members have no EnumMember values, so they serialize by name as "Size512" or
        /// "Size4096", while their numbers stay the byte sizes.
        /// </summary>
        Size512 = 512,
        Size4096 = 4096
    }

    /// <summary>
    /// Wipe is the only action and travels as "wipe".
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DiskAction
    {
        /// <summary>
        /// Wipe Volume
        /// </summary>
        [VisibleMember("IDS_PHYSICAL_DISKS_WIPE")]
        [EnumMember(Value = "wipe")] Wipe
    }
}
