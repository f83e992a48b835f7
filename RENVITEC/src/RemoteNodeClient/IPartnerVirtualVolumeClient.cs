/*
 * Declares asynchronous operations for virtual volumes on a partner node, in parallel Nvmf and
 * plain families: simple and high-availability creation, adding and removing HA partners, changing
 * HA communication channels, resizing, access rights, synchronization, maintenance mode and
 * orphaned device cleanup. Each operation takes a single parameter object, except environment
 * preparation, which takes none.
 */
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualVolume;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualDisk;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;

namespace RemoteNodeClient
{
    public interface IPartnerVirtualVolumeClient
    {
        Task CreateNvmfSimpleVirtualVolumeAsync(NvmfVirtualVolumeCreationParams createNvmfVirtualDiskModel);

        Task CreateNvmfHaVirtualVolumeAsync(HaNvmfVirtualVolumeCreationParams creationParams);

        /// <summary>
        /// Nvmf HA partner creation and removal use their own parameter types, separate from the
        /// plain HA partner members below.
        /// </summary>
        Task CreateNvmfHaPartnerAsync(NvmfHaDeviceCreationParams haPartner);

        Task ChangeNvmfPartnerChannelsAsync(PartnerHaCommunicationChannelsConfig haChannelsConfig);

        Task AddPartnerToHaNvmfVirtualDiskAsync(AddNvmfPartnerParams addPartnerParams);

        /// <summary>
        /// Unlike every other member here, this takes no parameters at all.
        /// </summary>
        Task PrepareSpdkEnvironmentAsync();

        Task ChangeDiskSizeAsync(VirtualVolumeEditParams virtualVolumeEditParams);

        Task CreateSimpleVirtualVolumeAsync(VirtualVolumeCreateParams createParams);

        Task DeleteVirtualVolumeAsync(VirtualVolumeDeleteParamsModel deleteVirtualDiskParams);

        Task RemoveNvmfHaPartnerAsync(NvmfHaPartnerDeletionParams haPartnerDeletionParams);

        Task RemoveHaPartnerAsync(HaPartnerDeleteParams haPartnerDeleteParams);

        Task ChangeAccessRightsAsync(ChangeAccessRightsParamsModel changeAccessRightsParams);

        Task ChangeHaCommunicationChannelsAsync(HaCommunicationChannelsConfig haChannelsConfig);

        Task MarkAsSynchronizeAsync(HaSynchronizationParams syncParams);

        Task SwitchMaintenanceModeAsync(EditMaintenanceModeParams editParams);

        Task RemoveOrphanedDeviceAsync(RemoveOrphanedDeviceParams removeOrphanedDeviceParams);

        Task SetNvmfHaHeartbeatPolicyAsync(NvmfHaSetHeartbeatPolicyParams heartbeatParams);
        Task CreateHaVirtualDiskAsync(VirtualVolumeCreateParams virtualVolumeCreateParams);
        /// <summary>
        /// The only member here that returns a task model; every other operation completes without
        /// a result to inspect.
        /// </summary>
        Task<TaskPlainModel> AddHaPartnerAsync(HaPartnerAddParams addParams);
    }
}
