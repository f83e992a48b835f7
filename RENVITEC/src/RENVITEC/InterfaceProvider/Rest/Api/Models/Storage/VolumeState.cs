/*
 * Volume lifecycle states, written to and read from JSON as the lowercase strings set on each
 * member.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    /// <summary>
    /// Volume states
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VolumeState
    {
        /// <summary>
        /// Unmounted is 0, so an unset VolumeState reads as Unmounted.
        /// </summary>
        [EnumMember(Value = "unmounted")]
        Unmounted,
        [EnumMember(Value = "mounted")]
        Mounted,
        [EnumMember(Value = "claimed")]
        Claimed,
        [EnumMember(Value = "unclaimed")]
        Unclaimed,
        [EnumMember(Value = "reserved")]
        Reserved,
    }
}
