/*
 * Outcome of a connectivity fix, sent in JSON as the strings "success" or "failure".
 */
using System.Runtime.Serialization;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Services;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Appliance
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FixConnectivityInfoResult
    {
        /// <summary>
        /// Success is 0, so an unset value reads as Success.
        /// </summary>
        [EnumMember(Value = "success")] Success,
        [EnumMember(Value = "failure")] Failure,
    }
}
