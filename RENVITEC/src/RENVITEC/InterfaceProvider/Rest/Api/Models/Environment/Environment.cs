using System;
using System.Runtime.Serialization;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Environment
{
    /// <summary>
    /// Enum for describing the type of a log level
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LogLevelType
    {

        /// <summary>
        /// Trace-level logging
        /// </summary>
        [EnumMember(Value = "Trace")]
        Trace,

        /// <summary>
        /// Debug-level logging
        /// </summary>
        [EnumMember(Value = "Debug")]
        Debug,

        /// <summary>
        /// Info-level logging
        /// </summary>
        [EnumMember(Value = "Info")]
        Info,

        /// <summary>
        /// Warn-level logging
        /// </summary>
        [EnumMember(Value = "Warn")]
        Warn,

        /// <summary>
        /// Error-level logging
        /// </summary>
        [EnumMember(Value = "Error")]
        Error,

        /// <summary>
        /// Fatal-level logging
        /// </summary>
        [EnumMember(Value = "Fatal")]
        Fatal,

        /// <summary>
        /// Never log any messages
        /// </summary>
        [EnumMember(Value = "Off")]
        Off
    }

    /// <summary>
    /// Serialized as "unknown", "vmware", "hyperv" or "kvm". Unknown is 0, so a hypervisor that was
    /// never set reads as unknown.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HypervisorTypeModel
    {
        [EnumMember(Value = "unknown")] Unknown,

        [EnumMember(Value = "vmware")] VMware,

        [EnumMember(Value = "hyperv")] HyperV,

        [EnumMember(Value = "kvm")] Kvm
    }

    /// <summary>
    /// An unset state is 0 and reads as Ok, not NotConfigured. Two wire values, "notConfigured" and
    /// "needReboot", are camel case.
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServiceState
    {
        [EnumMember(Value = "ok")] Ok,
        [EnumMember(Value = "invalid")] Invalid,
        [EnumMember(Value = "notConfigured")] NotConfigured,
        [EnumMember(Value = "needReboot")] NeedReboot
    }

    /// <summary>
    /// None is 0, so a license state that was never filled in serializes as "none".
    /// </summary>
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LicenseState
    {
        [EnumMember(Value = "none")] None,
        [EnumMember(Value = "free")] Free,
        [EnumMember(Value = "trial")] Trial,
        [EnumMember(Value = "licensed")] Licensed
    }
}
