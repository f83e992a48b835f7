/*
 * Declares asynchronous storage pool operations on a partner node: listing pools, querying
 * availability profiles for a set of physical disks, and creating, deleting, rebuilding or editing
 * pools.
 */
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;
using System.Collections.Generic;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool;
using RestSharp;
using Newtonsoft.Json;
using System.Net.Http;

namespace RemoteNodeClient
{
    public interface IPartnerNodePoolClient
    {
        Task<IEnumerable<StoragePool>> GetStoragePoolsAsync(string nodeId);
        Task<AvailabilityProfilesInfo> GetPoolsProfilesAsync(PhysicalDiskIdentity[] disks);
        Task<PoolProfile> GetPoolProfileBasedAvailableConfigurationsAsync(PoolIdentity poolIdentity);
        /// <summary>
        /// Creation and deletion return a task model the caller can track, while rebuild and edit
        /// return a bare Task with no result to inspect.
        /// </summary>
        Task<TaskPlainModel> CreatePoolAsync(CreationPoolsParamsModel creationPool);
        Task<TaskPlainModel> DeletePoolAsync(DeletePoolParams deletePoolParams);
        Task RebuildPoolAsync(RebuildPoolParams rebuildPoolParams);
        Task EditPoolAsync(EditingPoolParams editingPool);
    }
}
