using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Attributes;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool
{
    /// <summary>
    /// Rebuild is the only member and equals 0, so any unset PoolState reads as Rebuild.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PoolState
    {
        /// <summary>
        /// Rebuild Pool/RAID array
        /// </summary>
        [VisibleMember("IDS_POOL_STATE_REBUILD")]
        [EnumMember(Value = "rebuild")]
        Rebuild
    }

    /// <summary>
    /// Same members and wire names as PoolClearMethod.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ClearMethod
    {
        /// <summary>
        /// Unknown or unsupported method
        /// </summary>
        [EnumMember(Value = "none")]
        None,

        /// <summary>
        /// SSD -> Reset SSD space to initial state
        /// </summary>
        [EnumMember(Value = "unmap")]
        Unmap,

        /// <summary>
        /// HDD-> Fill by zeros
        /// </summary>
        [EnumMember(Value = "writeZeroes")]
        WriteZeroes
    }
}
