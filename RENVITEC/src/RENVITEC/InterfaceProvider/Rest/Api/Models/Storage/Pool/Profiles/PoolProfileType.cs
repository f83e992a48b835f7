/*
 * Maps storage pool profile choices to the camel-case strings used in REST JSON. Newtonsoft's
 * StringEnumConverter reads and writes each member by its EnumMember value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PoolProfileType
    {
        /// <summary>
        /// This member is implicitly 0, so an unset PoolProfileType field holds BetterRedundancy.
        /// </summary>
        [EnumMember(Value = "betterRedundancy")] BetterRedundancy,
        [EnumMember(Value = "highCapacity")] HighCapacity,
        [EnumMember(Value = "performance")] Performance,
        [EnumMember(Value = "manual")] Manual,
        [EnumMember(Value = "veeamHardenedRepository")] VeeamHardenedRepository,
        [EnumMember(Value = "hardwareRAID")] HardwareRAID,
        [EnumMember(Value = "singleDisk")] SingleDisk,
        [EnumMember(Value = "csal")] CSAL,
    }
}
