/*
 * Volume availability, sent as snake_case strings such as "highly_available". Explicit values from
 * Simple = 0 to Unknown = 5 fix the integers, so an unset field holds Simple, not Unknown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum AvailabilityType
{
    [EnumMember(Value = "simple")] Simple = 0,
    [EnumMember(Value = "not_available")] NotAvailable = 1,
    [EnumMember(Value = "limited_availability")] LimitedAvailability = 2,
    [EnumMember(Value = "highly_available")] HighlyAvailable = 3,
    [EnumMember(Value = "down")] Down = 4,
    [EnumMember(Value = "unknown")] Unknown = 5
}
