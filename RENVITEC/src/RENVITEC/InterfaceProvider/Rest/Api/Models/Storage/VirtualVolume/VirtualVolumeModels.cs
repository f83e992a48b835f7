/*
 * Declares the data-contract request and result types for virtual volumes and their Ha and Nvmf
 * partner setup: creation, deletion, partner add and remove, synchronization, heartbeat policy,
 * channel configuration, maintenance mode, orphan removal and node validation. Only
 * VirtualVolumeEditParams declares a member, the disk id. IPartnerNodeClient.ValidateNodesAsync
 * takes HaValidateConfigParams and returns ValidateNodesResult.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualVolume;

[DataContract]
public class VirtualVolumeEditParams
{
    /// <summary>
    /// Carried under the key "diskId" when serialized by data contract.
    /// </summary>
    [DataMember(Name = "diskId")]
    public string DiskId { get; set; }
}

[DataContract] public class VirtualVolumeCreateParams { }
[DataContract] public class VirtualVolumeDeleteParamsModel { }
[DataContract] public class NvmfVirtualVolumeCreationParams { }
[DataContract] public class HaNvmfVirtualVolumeCreationParams { }
[DataContract] public class NvmfHaDeviceCreationParams { }
[DataContract] public class NvmfHaPartnerDeletionParams { }
[DataContract] public class NvmfHaSetHeartbeatPolicyParams { }
[DataContract] public class AddNvmfPartnerParams { }
[DataContract] public class PartnerHaCommunicationChannelsConfig { }
[DataContract] public class HaCommunicationChannelsConfig { }
[DataContract] public class HaPartnerAddParams { }
[DataContract] public class HaPartnerDeleteParams { }
[DataContract] public class HaSynchronizationParams { }
[DataContract] public class EditMaintenanceModeParams { }
[DataContract] public class RemoveOrphanedDeviceParams { }
[DataContract] public class HaValidateConfigParams { }
[DataContract] public class ValidateNodesResult { }
