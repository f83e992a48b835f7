using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    /// <summary>
    /// The EnumMember strings are the values sent and accepted on the wire, because
    /// StringEnumConverter reads and writes them. A member can be renamed freely, but changing a
    /// string breaks callers that send the old value.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VolumeType
    {
        [EnumMember(Value = "standard")]
        Standard,
        [EnumMember(Value = "backupRepository")]
        BackupRepository,
        [EnumMember(Value = "raw")]
        Raw,
        [EnumMember(Value = "standard_legacy_v1")]
        StandardLegacyV1
    }

    /// <summary>
    /// Storage backend kinds travel as the lower-case strings below. The legacy entries are
    /// separate wire values of their own and are not aliases of Hardware or MD.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StorageType
    {
        [EnumMember(Value = "hardware")]
        Hardware,
        [EnumMember(Value = "md")]
        MD,
        [EnumMember(Value = "zfs")]
        ZFS,
        [EnumMember(Value = "hardware_legacy_v1")]
        HardwareLegacyV1,
        [EnumMember(Value = "md_legacy_v1")]
        MDLegacyV1,
        [EnumMember(Value = "csal")]
        CSAL,
        [EnumMember(Value = "single_disk")]
        SingleDisk,
        [EnumMember(Value = "open_cas")]
        OpenCas
    }

    /// <summary>
    /// Protocol of a file share. Only the strings "smb" and "nfs" are accepted when it is read from
    /// JSON.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileShareTypeConfigurationModel
    {
        [EnumMember(Value = "smb")]
        SMB,
        [EnumMember(Value = "nfs")]
        NFS
    }

    /// <summary>
    /// State of a file share as it arrives from the backend. Active is the zero value, so a field
    /// of this type left unset reads as Active.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileShareStateConfigurationModel
    {
        /// <summary>
        /// File share is available
        /// </summary>
        [EnumMember(Value = "active")]
        Active,
        /// <summary>
        /// File share is being created
        /// </summary>
        [EnumMember(Value = "creating")]
        Creating,
        /// <summary>
        /// File share was created but is unavailable
        /// </summary>
        [EnumMember(Value = "missing")]
        Missing,
        /// <summary>
        /// The backend did not complete file share creation
        /// </summary>
        [EnumMember(Value = "incomplete")]
        Incomplete,
        /// <summary>
        /// The backend failed to create file share
        /// </summary>
        [EnumMember(Value = "failedToCreate")]
        FailedToCreate,
        /// <summary>
        /// File share import failed
        /// </summary>
        [EnumMember(Value = "failedToImport")]
        FailedToImport,
        /// <summary>
        /// File share is not managed by the system
        /// </summary>
        [EnumMember(Value = "unmanaged")]
        Unmanaged
    }

    /// <summary>
    /// Every member has an explicit number, so inserting a member does not shift the codes of the
    /// others. Through the string converter the wire carries the upper-case EnumMember names
    /// instead of the numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ValidateNodeState
    {
        /// <summary>
        /// Node is valid, success
        /// </summary>
        [EnumMember(Value = "VALID")]
        Valid = 0,
        /// <summary>
        /// Node not found by nodeId
        /// </summary>
        [EnumMember(Value = "NODE_NOT_FOUND")]
        NodeNotFound = 1,
        /// <summary>
        /// Node doesn't have high availability feature flag
        /// </summary>
        [EnumMember(Value = "NODE_HAVE_NOT_HA_FLAG")]
        NodeHaveNotHAFlag = 2,
        /// <summary>
        /// Found volumes incompatible with current node
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND")]
        NoCompatibleVolumesWasFound = 3,
        /// <summary>
        /// Invalid node license
        /// </summary>
        [EnumMember(Value = "INVALID_LICENSE")]
        InvalidLicense = 4,
        /// <summary>
        /// Expired node license
        /// </summary>
        [EnumMember(Value = "LICENSE_EXPIRED")]
        LicenseExpired = 5,
        /// <summary>
        /// Node doesn't have license
        /// </summary>
        [EnumMember(Value = "NODE_HAVE_NOT_LICENSE")]
        NodeHaveNotLicense = 6,
        /// <summary>
        /// Incompatible node hardware
        /// </summary>
        [EnumMember(Value = "INCOMPATIBLE_HARDWARE")]
        IncompatibleHardware = 7,
        /// <summary>
        /// License storage capacity have exceeded
        /// </summary>
        [EnumMember(Value = "LICENSE_CAPACITY_EXCEEDED")]
        LicenseStorageCapacityExceeded = 8,
        /// <summary>
        /// Found volumes incompatible with current node pool type
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_POOL_TYPE")]
        NoCompatibleVolumesWasFoundPoolType = 9,
        /// <summary>
        /// Found volumes incompatible with current node pool size
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_POOL_SIZE")]
        NoCompatibleVolumesWasFoundPoolSize = 10,
        /// <summary>
        /// Found volumes incompatible with current node pool disks
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_POOL_DISKS")]
        NoCompatibleVolumesWasFoundPoolDisks = 11,
        /// <summary>
        /// Found volumes incompatible with current node pool drive groups
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_POOL_GROUPS")]
        NoCompatibleVolumesWasFoundPoolGroups = 12,
        /// <summary>
        /// Found volume incompatible with remote node disk size
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_DISK_SIZE")]
        NoCompatibleVolumesWasFoundDiskSize = 13,
        /// <summary>
        /// Found volume incompatible with remote node disk media type
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_DISK_MEDIA_TYPE")]
        NoCompatibleVolumesWasFoundDiskMediaType = 14,
        /// <summary>
        /// Found volume incompatible with remote node free space
        /// </summary>
        [EnumMember(Value = "NO_COMPATIBLE_VOLUMES_WAS_FOUND_VOLUME_FREE_SPACE")]
        NoCompatibleVolumesWasFoundVolumeFreeSpace = 15
    }

    /// <summary>
    /// License class of a node. Unlicensed is the zero value, so an unset field of this type reads
    /// as unlicensed.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum GeneralLicenseType
    {
        [EnumMember(Value = "unlicensed")]
        Unlicensed,
        [EnumMember(Value = "free")]
        Free,
        [EnumMember(Value = "trial")]
        Trial,
        [EnumMember(Value = "paid")]
        Paid
    }

    /// <summary>
    /// The wire strings differ from the member names: Sync travels as "replica" and Heartbeat as
    /// "iscsi". Raw JSON has to be matched on those strings.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HaChannelType
    {
        /// <summary>
        /// Synchronization channel
        /// </summary>
        [EnumMember(Value = "replica")]
        Sync,
        /// <summary>
        /// Heartbeat channel
        /// </summary>
        [EnumMember(Value = "iscsi")]
        Heartbeat
    }

    /// <summary>
    /// Journal kind used for HA synchronization. Ram is the zero value and therefore also the value
    /// of an unset field.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SynchronizationJournalType
    {
        /// <summary>
        /// Synchronization RAM memory journal
        /// </summary>
        [EnumMember(Value = "ram")]
        Ram,
        /// <summary>
        /// Synchronization Disk Failure journal
        /// </summary>
        [EnumMember(Value = "diskFailure")]
        DiskFailure,
        /// <summary>
        /// Synchronization Continuous Journaling
        /// </summary>
        [EnumMember(Value = "diskContinuous")]
        DiskContinuous
    }

    /// <summary>
    /// DefaultValue names Balanced, but the CLR default of a field of this type is still Unknown
    /// (value 0). An unset field therefore reads as Unknown, not Balanced.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(HaSyncPriorityEnum.Balanced)]
    public enum HaSyncPriorityEnum
    {
        /// <summary>
        /// Unknown synchronization mode
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown,

        /// <summary>
        /// Balanced between faster synchronization and faster client processing
        /// </summary>
        [EnumMember(Value = "balanced")]
        Balanced,

        /// <summary>
        /// Faster synchronization// This mode will finish synchronizing with the peer node as fast as possible.However, operations against the current node will be significantly slower, because priority has been given to overall synchronization
        /// </summary>
        [EnumMember(Value = "fasterSynchronization")]
        FasterSynchronization,

        /// <summary>
        /// Faster Client Processing// This mode will finish synchronizing with the peer node as fast as possible, but will do the least amount of synchronization possible, at the cost of being slower in the future. This mode is useful for when you want to bring up the other node/network as fast as possible, and subsequent synchronization is less important.
        /// </summary>
        [EnumMember(Value = "fasterClientProcessing")]
        FasterClientProcessing,

        /// <summary>
        /// Witness
        /// </summary>
        [EnumMember(Value = "witness")]
        Witness,
    }

    /// <summary>
    /// ISCSI is both the DefaultValue and the zero member, so an unset field and the declared
    /// default agree.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(HaValidateProtocol.ISCSI)]
    public enum HaValidateProtocol
    {
        /// <summary>
        /// iSCSI protocol type
        /// </summary>
        [EnumMember(Value = "iscsi")]
        ISCSI,
        /// <summary>
        /// NVMf protocol type
        /// </summary>
        [EnumMember(Value = "nvmf")]
        NVMF
    }

    /// <summary>
    /// Failover strategy of an HA device, sent as "heartbeat" or "nodeMajority".
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]

    public enum FailoverStrategyType
    {
        /// <summary>
        /// Synchronous Auto Failover;Uses all configured and connected Replica & Heartbeat channels to run synchronous auto failover
        /// </summary>
        [EnumMember(Value = "heartbeat")] Heartbeat,

        /// <summary>
        /// HA Network Failover
        /// </summary>
        [EnumMember(Value = "nodeMajority")] NodeMajority
    }
}
