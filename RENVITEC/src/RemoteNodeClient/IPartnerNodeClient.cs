/*
 * Declares the calls one node makes to a partner node. These cover alerts, network adapters,
 * tasks, events, appliance and join handling, licensing, storage node info, environment and
 * time-zone queries, services, users and roles, node validation, distributed locks and event
 * messages. The file-share calls are grouped behind FileSharesClient, which
 * PartnerNodeFileSharesClient implements. Several user operations return a TaskPlainModel, the
 * record of the started task, instead of the finished result. Locking is paired: AcquireLockAsync
 * returns a LockIdentity, and ReleaseLockAsync takes a lock uid string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Appliance;
using RENVITEC.InterfaceProvider.Rest.Api.Models.DistributedLock;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Environment;
using RENVITEC.InterfaceProvider.Rest.Api.Models.EventBus;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Services;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualVolume;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;
using RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement;
using RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement.AccessManagement;

namespace RemoteNodeClient
{
    public interface IPartnerNodeClient
    {
        string Ip { get; }
        /// <summary>
        /// Entry point for file-share operations on the same partner.
        /// </summary>
        IPartnerNodeFileSharesClient FileSharesClient { get; }
        Task<List<ActionableAlert>> GetAlertsAsync(string nodeId);
        Task<List<NetworkAdapter>> GetNodeNetworkAsync(string nodeId);
        Task<List<RdmaSupportInfo>> GetRdmaSupportAsync(string nodeId);
        Task UpdateNodeNetworkAdapterSettingsAsync(NodesNetworkAdapterSettings adapterSettings);
        /// <summary>
        /// Tasks are read page by page according to the pagination parameters.
        /// </summary>
        Task<IEnumerable<TaskPlainModel>> GetTasksAsync(PaginationParams pagination, string nodeId);
        Task<TaskPlainModel> GetTaskAsync(string taskId);
        Task<CollectionPageContainer<EventModel>> GetEventsAsync(PaginationParams pagination, string nodeId);
        Task<AddAppliance> AddApplianceAsync(string nodeId, AddAppliance appliance);
        Task AddStorageApplianceAsync(ApplianceCredentials credentials);
        Task<JoinPartnerToken> GetJoinTokenAsync(string partnerId);
        Task<StorageNodeLicense> GetLicenseAsync(string nodeId);
        /// <summary>
        /// Network adapters are included by default here. GetStorageNodesAsync leaves them out by
        /// default.
        /// </summary>
        Task<StorageNode> GetStorageNodeAsync(string nodeId, bool includeNetworkAdapters = true, bool includeSshInfo = false, bool includeHardwareInfo = false);
        Task<List<StorageNode>> GetStorageNodesAsync(bool includeNetworkAdapters = false, bool includeSshInfo = false);
        Task DeleteApplianceAsync(DeleteAppliance data);
        Task<EnvironmentInfo> GetEnvironmentInfoAsync();
        Task PingAsync();
        Task<HostTimeZoneSettingsModel> GetTimeZoneInfoAsync();
        Task<JoinSettings> GetJoinSettingsAsync();
        Task ChangeServiceStateAsync(string serviceId, ChangeSystemServiceStateParams systemServiceStateParams);
        Task<IEnumerable<UserAccessData>> GetUsersAsync(string nodeId);
        /// <summary>
        /// Returns the task record of the creation, which callers can follow through GetTaskAsync.
        /// </summary>
        Task<TaskPlainModel> CreateUserAsync(UserCreationContext creationContext);
        Task<TaskPlainModel> CreatePrivilegedUserAsync(PrivilegedUserCreationContext creationContext);
        Task EditUserAsync(UserEditContext editContext);
        Task EditPrivilegedUserAsync(PrivilegedUserEditContext editContext);
        Task RemoveUsersAsync(IEnumerable<UserNodeIdentity> users);
        Task EditUserAccessAsync(UserAccessEditContext editContext);
        Task<IEnumerable<AccessRole>> GetRolesAsync(string nodeId);
        Task AssignUserToVolumeAsync(AssignUserToVolumeParams assignContext);
        Task ChangeUserSshConfigAsync(SetUserSshParams userSshParams);
        Task<ValidateNodesResult> ValidateNodesAsync(HaValidateConfigParams validateConfigParams);
        Task UpdateStorageData(UpdateDataConfig updateDataConfig);
        /// <summary>
        /// Every acquired lock should be released with ReleaseLockAsync.
        /// </summary>
        Task<LockIdentity> AcquireLockAsync(LockDescriptor lockDescriptor);
        Task ReleaseLockAsync(string lockUid);
        Task PutCommunicationEventAsync(EventMessage eventMessage);
    }
}
