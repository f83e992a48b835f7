/*
 * Virtual tape library model, written as an EnumMember string that here equals the member name.
 * All values are explicit: Unknown is 0 and the default, and the two models are 7 and 8.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.VTL
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VTLLibraryType
    {
        [EnumMember(Value = "Unknown")] Unknown = 0,
        [EnumMember(Value = "IBM_TS03584_LTO7")] IBM_TS03584_LTO7 = 7,
        [EnumMember(Value = "HP_MSL8096_LTO8")] HP_MSL8096_LTO8 = 8
    }
}
