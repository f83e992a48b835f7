/*
 * Tape cartridge generation, serialized as strings such as "LTO-5". The hyphen appears only in the
 * JSON string and not in the member name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.VTL
{
    /// <summary>
    /// Indicates type of tape
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VTLTapeType
    {
        /// <summary>
        /// Unknown is -1 and no member is 0, so an unset VTLTapeType holds 0, which matches no
        /// named member.
        /// </summary>
        [EnumMember(Value = "Unknown")] Unknown = -1,
        /// <summary>
        /// Each generation's integer equals its number, from LTO1 = 1 through LTO8 = 8.
        /// </summary>
        [EnumMember(Value = "LTO-1")] LTO1 = 1,
        [EnumMember(Value = "LTO-2")] LTO2 = 2,
        [EnumMember(Value = "LTO-3")] LTO3 = 3,
        [EnumMember(Value = "LTO-4")] LTO4 = 4,
        [EnumMember(Value = "LTO-5")] LTO5 = 5,
        [EnumMember(Value = "LTO-6")] LTO6 = 6,
        [EnumMember(Value = "LTO-7")] LTO7 = 7,
        [EnumMember(Value = "LTO-8")] LTO8 = 8,
    }
}
