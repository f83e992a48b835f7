/*
 * High-availability sync status, serialized as snake_case strings. The type has no DataContract
 * attribute, so StringEnumConverter alone maps the EnumMember values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;

[JsonConverter(typeof(StringEnumConverter))]
public enum HaStatus
{
    [EnumMember(Value = "single")] Single = 0,
    [EnumMember(Value = "every_synchronized")] EverySynchronized = 1,
    /// <summary>
    /// Only the two members above have explicit values. From here numbering continues implicitly,
    /// so OneOfTwoNotSynchronized is 2 and Broken is 8, and reordering these lines changes their
    /// integers.
    /// </summary>
    [EnumMember(Value = "one_of_two_not_synchronized")] OneOfTwoNotSynchronized,
    [EnumMember(Value = "one_of_three_not_synchronized")] OneOfThreeNotSynchronized,
    [EnumMember(Value = "two_of_three_not_synchronized")] TwoOfThreeNotSynchronized,
    [EnumMember(Value = "every_not_synchronized")] EveryNotSynchronized,
    [EnumMember(Value = "offline_witness")] OfflineWitness,
    [EnumMember(Value = "maintenance")] Maintenance,
    [EnumMember(Value = "broken")] Broken
}
