/*
 * Names the backend kind of a storage pool, sent in JSON as "hardware", "md" or "zfs".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool;

[DataContract]
[JsonConverter(typeof(StringEnumConverter))]
public enum StorageType
{
    /// <summary>
    /// Hardware is implicitly 0 and is the default value.
    /// </summary>
    [EnumMember(Value = "hardware")] Hardware,
    [EnumMember(Value = "md")] MD,
    [EnumMember(Value = "zfs")] ZFS
}
