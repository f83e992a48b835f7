using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Services
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SystemServiceStateEnum
    {
        [DataMember(Name = "start")]
        Start,
        [DataMember(Name = "stop")]
        Stop,
        [DataMember(Name = "restart")]
        Restart
    }
}
