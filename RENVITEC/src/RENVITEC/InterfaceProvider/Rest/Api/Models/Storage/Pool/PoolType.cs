/*
 * Pool layouts for hardware, MDADM, ZFS, CSAL, single-disk and OPEN_CAS storage, exchanged over
 * JSON as the snake_case strings in each EnumMember rather than by member name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool
{
    /// <summary>
    /// Only UNKNOWN has an explicit number; the rest count up from 0 in declaration order, so
    /// HW_RAID is 0, CSAL_RAID_0 is 17 and OPEN_CAS is 27, and inserting or reordering members
    /// shifts every later number.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PoolType
    { 
        //HW RAIDs
        [EnumMember(Value = "hw_raid")]
        HW_RAID,
        //ZFS Non-stripped types
        [EnumMember(Value = "zfs_stripe")]
        ZFS_Stripe,
        [EnumMember(Value = "zfs_mirror")]
        ZFS_Mirror,
        [EnumMember(Value = "zfs_raid_z")]
        ZFS_RAIDZ,
        [EnumMember(Value = "zfs_raid_z2")]
        ZFS_RAIDZ2,
        [EnumMember(Value = "zfs_raid_z3")]
        ZFS_RAIDZ3,
        //MDADM RAIDs
        [EnumMember(Value = "mdadm_raid_0")]
        MDADM_RAID_0,
        [EnumMember(Value = "mdadm_raid_1")]
        MDADM_RAID_1,
        [EnumMember(Value = "mdadm_raid_5")]
        MDADM_RAID_5,
        [EnumMember(Value = "mdadm_raid_6")]
        MDADM_RAID_6,
        [EnumMember(Value = "mdadm_raid_10")]
        MDADM_RAID_10,
        [EnumMember(Value = "mdadm_raid_50")]
        MDADM_RAID_50,
        [EnumMember(Value = "mdadm_raid_60")]
        MDADM_RAID_60,
        //ZFS Stripped types
        [EnumMember(Value = "zfs_stripped_mirror")]
        ZFS_Stripped_Mirror,
        [EnumMember(Value = "zfs_stripped_raid_z")]
        ZFS_Stripped_RAIDZ,
        [EnumMember(Value = "zfs_stripped_raid_z2")]
        ZFS_Stripped_RAIDZ2,
        [EnumMember(Value = "zfs_stripped_raid_z3")]
        ZFS_Stripped_RAIDZ3,
        [EnumMember(Value = "csal_raid_0")]
        CSAL_RAID_0,
        [EnumMember(Value = "csal_raid_concat")]
        CSAL_CONCAT,
        /// <summary>
        /// The wire string "single_disk" differs from the member name, so JSON text must use that
        /// string.
        /// </summary>
        [EnumMember(Value = "single_disk")]
        SINGLE_DISK_NO_RESILIENCY,
        /// <summary>
        /// HW_RAID ("hw_raid") and these level-specific members are distinct values with distinct
        /// strings.
        /// </summary>
        [EnumMember(Value = "hw_raid_0")]
        HW_RAID0,
        [EnumMember(Value = "hw_raid_1")]
        HW_RAID1,
        [EnumMember(Value = "hw_raid_5")]
        HW_RAID5,
        [EnumMember(Value = "hw_raid_6")]
        HW_RAID6,
        [EnumMember(Value = "hw_raid_10")]
        HW_RAID10,
        [EnumMember(Value = "hw_raid_50")]
        HW_RAID50,
        [EnumMember(Value = "hw_raid_60")]
        HW_RAID60,
        [EnumMember(Value = "open_cas")]
        OPEN_CAS,
        /// <summary>
        /// 0xFFFF is 65535, far above the sequential range, while default(PoolType) is HW_RAID, not
        /// UNKNOWN.
        /// </summary>
        [EnumMember(Value = "unknown")]
        UNKNOWN = 0xFFFF
    }
}
