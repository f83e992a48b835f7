/*
 * Kind of virtual volume. The JSON strings differ from the member names, so "swStandAlone" reads
 * as MiveRelImageFile and "swSpdkHaNvmf" as SpdkNvmfHa, and payloads must be matched by these
 * strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum VirtualVolumeType
{
    [EnumMember(Value = "swStandAlone")]  MiveRelImageFile,
    [EnumMember(Value = "swHa")]          MiveRelHa,
    [EnumMember(Value = "swSpdkStandAloneNvmf")]  SpdkNvmf,
    [EnumMember(Value = "swSpdkHaNvmf")]          SpdkNvmfHa
}
