using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.FileServices
{
    /// <summary>
    /// File share state
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileShareState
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
        [EnumMember(Value = "failed to create")]
        FailedToCreate,
        /// <summary>
        /// File share import failed
        /// </summary>
        [EnumMember(Value = "failed to import")]
        FailedToImport,
        /// <summary>
        /// File share is not managed by the system
        /// </summary>
        [EnumMember(Value = "unmanaged")]
        Unmanaged
    }

    /// <summary>
    /// File share type
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileShareType
    {
        /// <summary>
        /// Server Message Block protocol
        /// </summary>
        [EnumMember(Value = "SMB")]
        SMB,
        /// <summary>
        /// Network File System protocol
        /// </summary>
        [EnumMember(Value = "NFS")]
        NFS
    }

    /// <summary>
    /// Host access mode
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HostsAccessMode
    {
        /// <summary>
        /// Access from all hosts is forbidden
        /// </summary>
        [EnumMember(Value = "NONE")]
        None,
        /// <summary>
        /// Access from all hosts is allowed
        /// </summary>
        [EnumMember(Value = "ALL_HOSTS")]
        AllHosts,
        /// <summary>
        /// Access is allowed only from a certain list of hosts
        /// </summary>
        [EnumMember(Value = "SPECIFIED_HOSTS")]
        SpecifiedHosts
    }

    /// <summary>
    /// SMB user roles
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserRoleSMB
    {
        /// <summary>
        /// Regular user
        /// </summary>
        [EnumMember(Value = "User")]
        User,
        /// <summary>
        /// Administrator
        /// </summary>
        [EnumMember(Value = "Administrator")]
        Administrator
    }

    /// <summary>
    /// SMB user access level
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserAccessLevelSMB
    {
        /// <summary>
        /// Access is forbidden
        /// </summary>
        [EnumMember(Value = "no access")]
        NoAccess,
        /// <summary>
        /// Read only
        /// </summary>
        [EnumMember(Value = "read-only")]
        ReadOnly,
        /// <summary>
        /// Read and write permission
        /// </summary>
        [EnumMember(Value = "read-write")]
        ReadWrite
    }

    /// <summary>
    /// File share reservation type
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileShareReservationType
    {
        /// <summary>
        /// Default System Reservation
        /// </summary>
        [EnumMember(Value = "UPDATE_ACTION")]
        UpdateAction
    }
}
