/*
 * Declares storage-volume data-contract types. VolumeIdentity pairs a node id with a volume id,
 * and GetVolumesInfoModel carries a set of these identities. The remaining types declare no
 * members. IPartnerNodeClient.AssignUserToVolumeAsync takes AssignUserToVolumeParams.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    /// <summary>
    /// A volume is addressed by both ids. The volume id alone does not say which node to ask.
    /// </summary>
    [DataContract]
    public class VolumeIdentity
    {
        [DataMember(Name = "nodeId")]
        public string NodeId { get; set; }

        [DataMember(Name = "volumeId")]
        public string VolumeId { get; set; }
    }

    [DataContract]
    public class GetVolumesInfoModel
    {
        /// <summary>
        /// Starts as an empty list. A model built in code and left unfilled therefore sends an
        /// empty collection, not null.
        /// </summary>
        [DataMember(Name = "volumes")]
        public IEnumerable<VolumeIdentity> Volumes { get; set; } = new List<VolumeIdentity>();
    }

    [DataContract] public class StorageVolume { }
    [DataContract] public class CreateVolumesParams { }
    [DataContract] public class DeleteVolumeParams { }
    [DataContract] public class EditVolumeParams { }
    [DataContract] public class VolumesInfoModel { }
    [DataContract] public class AssignUserToVolumeParams { }
}
