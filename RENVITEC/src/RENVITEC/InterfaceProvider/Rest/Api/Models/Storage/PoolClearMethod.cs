using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    /// <summary>
    /// None is 0, so an unset clear method reads as "none". The wire names match ClearMethod.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PoolClearMethod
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
