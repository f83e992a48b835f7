/*
 * Failover method of a volume, written as "heartbeat", "nodeMajority" or "unknown". Unknown is 2,
 * so the default value 0 is Heartbeat.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum MiverelFailoverType
{
    [EnumMember(Value = "heartbeat")] Heartbeat = 0,
    [EnumMember(Value = "nodeMajority")] NodeMajority = 1,
    [EnumMember(Value = "unknown")] Unknown = 2
}
