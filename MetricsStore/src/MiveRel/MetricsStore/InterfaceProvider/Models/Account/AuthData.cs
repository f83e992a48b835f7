/*
 * Carries a single auth token serialized under the JSON name "token".
 */
using System.Runtime.Serialization;

namespace MiveRel.MetricsStore.InterfaceProvider.Models.Account
{
    [DataContract]
    public class AuthData
    {
        [DataMember(Name = "token")]
        public string Token { get; set; }
    }
}
