using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.VTL
{
    /// <summary>
    /// The integer values are Off = 0 and On = 1, not the 0x00 and 0x80 mode bytes.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WriteProtectTapeEnum
    {
        /// <summary>
        /// Byte 2 of MODE SENSE command value = 0x00
        /// </summary>
        [EnumMember(Value = "off")] Off,

        /// <summary>
        /// Byte 2 of MODE SENSE command value = 0x80
        /// </summary>
        [EnumMember(Value = "on")] On,
    }
}
