/*
 * Declares asynchronous volume operations on a partner node: listing storage and virtual volumes
 * by node id, changing storage volumes through parameter objects, and querying volume details.
 */
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;
using System.Collections.Generic;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;
using RestSharp;
using Newtonsoft.Json;
using System.Net.Http;

namespace RemoteNodeClient
{
    public interface IPartnerNodeVolumeClient
    {
        Task<IEnumerable<StorageVolume>> GetStorageVolumesAsync(string nodeId);
        Task<IEnumerable<VirtualVolume>> GetVirtualVolumesAsync(string nodeId);
        /// <summary>
        /// Create, delete and edit return a bare Task, giving the caller no result object to check.
        /// </summary>
        Task CreateStorageVolumeAsync(CreateVolumesParams createVolumeParams);
        Task DeleteStorageVolumeAsync(DeleteVolumeParams deleteStorageVolumeParams);
        Task EditStorageVolumeAsync(EditVolumeParams editVolumeParams);
        Task<VolumesInfoModel> GetStorageVolumeInfoAsync(GetVolumesInfoModel getVolumesInfo);
    }
}
