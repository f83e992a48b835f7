/*
 * Data contracts for appliance requests and replies, with their serialized names set by
 * DataMember; most of the types declare no members.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Appliance
{
    [DataContract]
    public class StorageNode
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    public class DeleteAppliance
    {
        [DataMember(Name = "applianceId")]
        public string ApplianceId { get; set; }
    }

    [DataContract]
    public class GetJoinPartnerToken
    {
        /// <summary>
        /// Serialized as partnerId through its DataMember name.
        /// </summary>
        [DataMember(Name = "partnerId")]
        public string partnerId { get; set; }
    }

    [DataContract] public class StorageNodeLicense { }
    [DataContract] public class AddAppliance { }
    [DataContract] public class ApplianceCredentials { }
    [DataContract] public class JoinPartnerToken { }
    [DataContract] public class JoinSettings { }
    [DataContract] public class UpdateDataConfig { }
}
