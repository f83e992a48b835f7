/*
 * Selects the volume transport, written to JSON as "tcp" or "rdma". The explicit values fix TCP at
 * 0, the default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualVolume;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum TransportType 
{
    [EnumMember(Value="tcp")] TCP = 0,
    [EnumMember(Value="rdma")] RDMA = 1
}
