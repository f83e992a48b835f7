/*
 * Exposes a partner storage node's REST API, rooted at /api/v1, as typed async methods for nodes,
 * networks, disks, pools, volumes, users, HA virtual disks, virtual tape libraries and locks. Each
 * method builds a relative route and picks a timeout in milliseconds from the constants below.
 * Reads and a few direct calls go straight through the remote host client and return its
 * deserialized reply. The other state-changing calls go through the task tracker's
 * ExecutePost/Put/DeleteWithTaskValidationAsync helpers. Both collaborators are handed in once
 * through the constructor and shared with the file-shares client it builds. Methods differ on an
 * empty reply: some return null, some an empty sequence, and two throw.
 */
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using NLog;
using DraroVia.Common.Data.Model;
using DraroVia.Common.Log;
using DraroVia.Utils.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Appliance;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Attributes;
using RENVITEC.InterfaceProvider.Rest.Api.Models.DistributedLock;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Environment;
using RENVITEC.InterfaceProvider.Rest.Api.Models.EventBus;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Network.HA;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Services;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualDisk;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.VirtualVolume;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;
using RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement;
using RENVITEC.InterfaceProvider.Rest.Api.Models.UserManagement.AccessManagement;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Volumes;
using RENVITEC.InterfaceProvider.Rest.Api.Models.VTL;

namespace RemoteNodeClient
{
    /// <summary>
    /// One object implements seven partner-facing interfaces, so callers holding only the disk,
    /// pool, volume, VTL or HA-network view all reach the same two collaborators and the same
    /// timeout table.
    /// </summary>
    public class PartnerNodeClient : IPartnerNodeClient, IPartnerNodeDiskClient, IPartnerNodePoolClient, IPartnerNodeVolumeClient,
        IHaNetworkValidator, IPartnerVirtualVolumeClient, IPartnerVTLClient
    {
        /// <summary>
        /// Timeouts here are in milliseconds; 1000 * 3600 = 3,600,000 ms, used by storage-volume
        /// creation and deletion, the longest wait of any request in this class.
        /// </summary>
        private const int _oneHourTimeoutMs = 1000 * 3600; // one hour
        /// <summary>
        /// 300,000 ms; shared by simple and Nvmf simple virtual volume creation, virtual volume
        /// deletion, the volume info query, storage data updates, both lock calls and communication
        /// events.
        /// </summary>
        private const int _defaultTimeoutMs = 1000 * 60 * 5; // 5 minutes
        /// <summary>
        /// 60,000 ms; the fallback for the network prepare and rollback calls when no TimeSpan is
        /// given, and the base of the 60,000 * 6 = 360,000 ms wait for Nvmf HA virtual volume
        /// creation.
        /// </summary>
        private const int _slowOperationRequestTimeoutMs = 1000 * 60;  // one minute
        /// <summary>
        /// 7,000 ms; used by plain GET queries and by a few short calls such as the join token
        /// POST, the service-state change and appliance removal.
        /// </summary>
        private const int _fastOperationRequestTimeoutMs = 1000 * 7;   // 7 seconds
        /// <summary>
        /// 900,000 ms for pool creation, the same value as _editPoolTimeoutMs and
        /// _rebuildPoolTimeoutMs, written here as a product.
        /// </summary>
        private const int _createPoolrequestTimeoutMs = 1000 * 60 * 15; // 15 minutes
        /// <summary>
        /// 180,000 ms; besides disk wipe and delete it also bounds the Nvmf HA partner create, add
        /// and remove calls and both channel-change calls.
        /// </summary>
        private const int _checkDisksStateTimeoutMs = 1000 * 60 * 3; // 3 minutes
        private const int _rescanDisksStateTimeoutMs = 1000 * 60;    // 1 minute
        /// <summary>
        /// 900,000 ms; besides pool edits it is reused for pool deletion and for the virtual volume
        /// resize in ChangeDiskSizeAsync.
        /// </summary>
        private const int _editPoolTimeoutMs = 900000;               // 15 minutes
        private const int _rebuildPoolTimeoutMs = 900000;            // 15 minutes
        private const int _addApplianceTimeoutMs = 60000;            // 1 minute
        /// <summary>
        /// 100,000 ms, used only by RemoveHaPartnerAsync.
        /// </summary>
        private const int _removePartnerTimeoutMs = 100000;          // 100 seconds
        /// <summary>
        /// 150,000 ms, used only by CreateHaVirtualDiskAsync.
        /// </summary>
        private const int _createHaVirtualVolumeTimeoutMs = 150000;  // 2.5 minutes
        /// <summary>
        /// 120,000 ms, used only by AddHaPartnerAsync.
        /// </summary>
        private const int _addHaPartnerTimeoutMs = 120000;           // 2 minutes
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Sends direct GET/POST/DELETE requests and returns the deserialized reply; assigned only
        /// in the constructor and also the source of Ip.
        /// </summary>
        private IRemoteHostClient _remoteHostClient;
        /// <summary>
        /// Carries the state-changing requests through its task-validation helpers; some of these
        /// yield a TaskPlainModel that methods such as CreatePoolAsync hand back to their callers.
        /// </summary>
        private IRemoteTaskTracker _taskTracker;
        /// <summary>
        /// Built in the constructor from the same two collaborators, so file-share calls use the
        /// same remote host client and task tracker as this object.
        /// </summary>
        private IPartnerNodeFileSharesClient _partnerNodeFileSharesClient;

        /// <summary>
        /// Not stored here: the address is read from the remote host client on each access.
        /// </summary>
        public string Ip
        {
            get => _remoteHostClient.Ip;
        }

        public IPartnerNodeFileSharesClient FileSharesClient
        {
            get => _partnerNodeFileSharesClient;
        }

        /// <summary>
        /// The arguments are stored without null checks.
        /// </summary>
        public PartnerNodeClient(IRemoteHostClient remoteHostClient, IRemoteTaskTracker taskTracker)
        {
            _remoteHostClient = remoteHostClient;
            _taskTracker = taskTracker;
            // Created once per client and given the same two instances, so FileSharesClient works
            // against the same remote host client and task tracker as this object.
            _partnerNodeFileSharesClient = new PartnerNodeFileSharesClient(remoteHostClient, taskTracker);
        }

        /// <summary>
        /// Returns null, not an empty list, when the reply or its Collection is null; otherwise the
        /// collection is copied into a new List.
        /// </summary>
        public async Task<List<ActionableAlert>> GetAlertsAsync(string nodeId)
        {
            _logger.DebugMethodStarted($"Get alerts from remote node. [Node ID: {nodeId}]");
            var command = $"/api/v1/events/alerts?nodeId={nodeId}";

            // Get request with timeout parameter.
            var alerts = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<ActionableAlert>>(command, _fastOperationRequestTimeoutMs);
            _logger.DebugMethodFinished($"Get alerts from remote node is completed. [Node ID: {nodeId}]");
            return alerts?.Collection?.ToList();
        }

        /// <summary>
        /// Same null-propagating shape as GetAlertsAsync: a null reply or Collection yields null,
        /// otherwise a new List.
        /// </summary>
        public async Task<List<NetworkAdapter>> GetNodeNetworkAsync(string nodeId)
        {
            _logger.Info($"Get node networks from remote node. [Node ID: {nodeId}]");
            var command = $"/api/v1/network/adapters?nodeId={nodeId}";

            var networkAdapters = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<NetworkAdapter>>(command, _fastOperationRequestTimeoutMs);
            _logger.Info($"Get node networks from remote node is completed. [Node ID: {nodeId}]");
            return networkAdapters?.Collection?.ToList();
        }

        /// <summary>
        /// Uses the checkRdmaSupport sub-route of the adapters endpoint with the 7-second timeout;
        /// a null reply or Collection yields null.
        /// </summary>
        public async Task<List<RdmaSupportInfo>> GetRdmaSupportAsync(string nodeId)
        {
            _logger.Info($"Get RDMA support info from remote node. [Node ID: {nodeId}]");
            var command = $"/api/v1/network/adapters/checkRdmaSupport?nodeId={nodeId}";

            var networkInfoAdapters =
                await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<RdmaSupportInfo>>(
                    command, _fastOperationRequestTimeoutMs);
            _logger.Info($"Get RDMA support info from remote node is completed. [Node ID: {nodeId}]");
            return networkInfoAdapters?.Collection?.ToList();
        }

        /// <summary>
        /// Passes null as the timeout argument instead of one of the constants, and returns no
        /// result to the caller.
        /// </summary>
        public async Task UpdateNodeNetworkAdapterSettingsAsync(NodesNetworkAdapterSettings adapterSettings)
        {
            var command = $"/api/v1/network/adapters";
            // The body is serialized to JSON for this message on every call, whatever the log
            // level, because the interpolated string is built before Info is called.
            _logger.Info($"Send POST request to endpoint '{command}' with body '{JsonConvert.SerializeObject(adapterSettings)}'");
            await _taskTracker.ExecutePostWithTaskValidationAsync(command, adapterSettings, null);
        }

        /// <summary>
        /// Returns null after logging an error when the reply or its Collection is null, so callers
        /// must check before enumerating.
        /// </summary>
        public async Task<IEnumerable<TaskPlainModel>> GetTasksAsync(PaginationParams pagination, string nodeId)
        {
            _logger.Info($"Get tasks from node with ID {nodeId}. [PageIndex: {pagination.PageNumber}, PageSize: {pagination.PageSize}, Order: {pagination.Order.ToString()}]");
            // Order is written through its ToString and includeProgress=true is always appended;
            // PageSize 20, PageNumber 1 and node n1 give
            // /api/v1/tasks?PageSize=20&PageNumber=1&Order=<order
            // name>&NodeId=n1&includeProgress=true.
            var command = $"/api/v1/tasks?PageSize={pagination.PageSize}"
                + $"&PageNumber={pagination.PageNumber}"
                + $"&Order={pagination.Order}"
                + $"&NodeId={nodeId}"
                + "&includeProgress=true";

            var rgTasks = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<TaskPlainModel>>(command, _fastOperationRequestTimeoutMs);
            var tasks = rgTasks?.Collection;
            if (tasks == null)
            {
                _logger.Error($"Error receiving a tasks data. [NodeId: {nodeId}]");

                return null;
            }

            // The lambda defers JSON serialization of the tasks until NLog finds Trace enabled,
            // unlike the eager Info strings elsewhere in this class.
            _logger.Trace(() => $"Async tasks data: {tasks.ToJsonNew()}");

            return tasks;
        }

        /// <summary>
        /// A null reply is logged as an error and returned as null rather than thrown.
        /// </summary>
        public async Task<TaskPlainModel> GetTaskAsync(string taskId)
        {
            _logger.Info($"Get task with ID {taskId} from partner node.");
            var command = $"/api/v1/tasks/{taskId}";

            var task = await _remoteHostClient.ExecuteGetCommandAsync<TaskPlainModel>(command, _fastOperationRequestTimeoutMs);
            if (task == null)
            {
                _logger.Error($"Error receiving a task data. [Task Id: {taskId}]");

                return null;
            }
            _logger.Info($"Async task data. [Id: {task.Id}, Duration: {task.Duration}, Proggress: {task.Progress}, Status: {task.Status}, StatusCode: {task.StatusCode}]");

            return task;
        }

        /// <summary>
        /// Unlike GetTasksAsync, a null reply becomes an empty CollectionPageContainer rather than
        /// null, and the request waits up to 60 seconds instead of 7.
        /// </summary>
        public async Task<CollectionPageContainer<EventModel>> GetEventsAsync(PaginationParams pagination, string nodeId)
        {
            _logger.Info($"Get events from node with ID {nodeId}. [PageIndex: {pagination.PageNumber}, PageSize: {pagination.PageSize}, Order: {pagination.Order.ToString()}]");
            var command = $"/api/v1/events/pages?PageSize={pagination.PageSize}"
                + $"&PageNumber={pagination.PageNumber}"
                + $"&Order={pagination.Order}"
                + $"&NodeId={nodeId}";

            var events = await _remoteHostClient.ExecuteGetCommandAsync<CollectionPageContainer<EventModel>>(command, _slowOperationRequestTimeoutMs);
            if (events == null)
            {
                _logger.Error($"Error receiving a events data. [NodeId: {nodeId}]");

                return new CollectionPageContainer<EventModel>();
            }

            // Both messages are lambdas, so counting and serializing the events run only when
            // Debug or Trace is enabled.
            _logger.Debug(() => $"Events received: {events.Collection.Count()}");
            _logger.Trace(() => $"Events data: {events.ToJsonNew()}");

            return events;
        }

        /// <summary>
        /// nodeId appears only in the log text; the POST goes to the host behind the remote host
        /// client, and a null reply becomes an empty sequence.
        /// </summary>
        public async Task<IEnumerable<NetworkValidationResult>> ValidateLocalNetworkAsync(
            string nodeId, HaNetworksValidationConfig networksConfig)
        {
            _logger.Info($"Validate local network on partner node with Id '{nodeId}'.]");
            _logger.Debug($"Network config: {networksConfig.ToJsonNew()}");
            var command = $"/api/v1/network/ha/validateLocalNetworkConfig";

            // Post request with timeout parameter.
            var taskResult = await _remoteHostClient.ExecutePostCommandAsync<List<NetworkValidationResult>>(
                command, networksConfig, _slowOperationRequestTimeoutMs);
            _logger.Info($"Validation of the local network on the partner node is completed. [Node Id: {nodeId}]");
            return taskResult ?? Enumerable.Empty<NetworkValidationResult>();
        }

        public async Task<NetworkValidationPreparingResult> PrepareLocalNetworkAsync(
            string nodeId, HaNetworksConfig networksConfig, TimeSpan? timeout = null)
        {
            _logger.Info($"Prepare local network on partner node with Id '{nodeId}'.]");
            _logger.Debug($"Network config: {networksConfig.ToJsonNew()}");
            var command = $"/api/v1/network/ha/prepareLocalNetwork";
            // A caller-supplied TimeSpan overrides the 60-second default; two minutes gives
            // (int)120000.0 = 120,000 ms. The cast holds the value only while it stays below
            // int.MaxValue milliseconds, about 24.8 days.
            var requestTimeoutMs = timeout is null ? _slowOperationRequestTimeoutMs : (int)timeout.Value.TotalMilliseconds;

            // Post request with timeout parameter.
            var taskResult = await _remoteHostClient.ExecutePostCommandAsync<NetworkValidationPreparingResult>(
                command, networksConfig, requestTimeoutMs);
            _logger.Info($"Preparing of the local network on the partner node is completed. [Node Id: {nodeId}]");
            // The result is returned as received, so a null reply reaches the caller as null.
            return taskResult;
        }

        /// <summary>
        /// The transactions are sent as the POST body; the string reply is only written to the log
        /// and not returned.
        /// </summary>
        public async Task RollbackLocalNetworkAsync(
            string nodeId, IEnumerable<Transaction> transactions, TimeSpan? timeout = null)
        {
            _logger.Info($"Rollback local network on partner node with Id '{nodeId}'.]");
            _logger.Debug($"Transactions: {transactions.ToJsonNew()}");
            var command = $"/api/v1/network/ha/rollbackLocalNetwork";
            // Same timeout rule as PrepareLocalNetworkAsync: null means 60,000 ms.
            var requestTimeoutMs = timeout is null ? _slowOperationRequestTimeoutMs : (int)timeout.Value.TotalMilliseconds;

            // Post request with timeout parameter.
            var response = await _remoteHostClient.ExecutePostCommandAsync<string>(command, transactions, requestTimeoutMs);
            _logger.Info($"Rollback of the local network on the partner node is completed. [Node Id: {nodeId}, Request: {response}]");
        }

        /// <summary>
        /// Direct POST without task tracking; nodeId goes into the route and the reply is
        /// deserialized as AddAppliance.
        /// </summary>
        public Task<AddAppliance> AddApplianceAsync(string nodeId, AddAppliance appliance)
        {
            var command = $"/api/v1/storage/nodes/{nodeId}/add";
            return _remoteHostClient.ExecutePostCommandAsync<AddAppliance>(command, appliance, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Posts the credentials to the managedAppliances collection through the task tracker with
        /// the 60-second timeout.
        /// </summary>
        public Task AddStorageApplianceAsync(ApplianceCredentials credentials)
        {
            var command = $"/api/v1/managedAppliances";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, credentials, _slowOperationRequestTimeoutMs);
        }

        public Task<JoinPartnerToken> GetJoinTokenAsync(string partnerId)
        {
            var command = "/api/v1/storage/nodes/joinPartnerToken";
            // The partner ID travels in a GetJoinPartnerToken body rather than in the query
            // string.
            var parameters = new GetJoinPartnerToken()
            {
                partnerId = partnerId
            };

            return _remoteHostClient.ExecutePostCommandAsync<JoinPartnerToken>(command, parameters, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// nodeId is not sent: the license comes from the host behind the remote host client, and
        /// nodeId is used only in the error text. A null reply throws a plain Exception instead of
        /// returning null.
        /// </summary>
        public async Task<StorageNodeLicense> GetLicenseAsync(string nodeId)
        {
            var command = $"/api/v1/servicehost/license";

            var license = await _remoteHostClient.ExecuteGetCommandAsync<StorageNodeLicense>(command, _fastOperationRequestTimeoutMs);
            if (license == null)
            {
                _logger.Error($"Cannot get remote node license with ID '{nodeId}");
                throw new Exception($"Cannot get remote node license with ID '{nodeId}'");
            }

            return license;
        }

        public async Task<StorageNode> GetStorageNodeAsync(string nodeId, bool includeNetworkAdapters = true,
            bool includeSshInfo = false, bool includeHardwareInfo = false)
        {
            _logger.Info($"Get storage node with Id '{nodeId}'");
            // Booleans are interpolated through ToString, so includeNetworkAdapters=true puts
            // includeNetworkAdapters=True in the query.
            var command = $"/api/v1/managedAppliances?Id={nodeId}" +
                          $"&includeNetworkAdapters={includeNetworkAdapters}" +
                          $"&includeSshInfo={includeSshInfo}" +
                          $"&includeHardwareInfo={includeHardwareInfo}";

            var collectionContainer = await _remoteHostClient.ExecuteGetCommandAsync
                <CollectionContainer<StorageNode>>(command, _fastOperationRequestTimeoutMs);
            // The reply is filtered again by exact Id; if the container, its Collection or a
            // matching entry is missing, the method logs and throws a plain Exception.
            var node = collectionContainer?.Collection?.FirstOrDefault(p => p.Id == nodeId);
            if (node == null)
            {
                _logger.Error($"Remote node with ID '{nodeId}' not found in response.");
                throw new Exception($"Cannot get remote node with ID '{nodeId}'");
            }

            return node;
        }

        public async Task<List<StorageNode>> GetStorageNodesAsync(bool includeNetworkAdapters = false, bool includeSshInfo = false)
        {
            _logger.Info("Get storage nodes");
            var command = "/api/v1/managedAppliances" +
                          $"?includeNetworkAdapters={includeNetworkAdapters}" +
                          $"&includeSshInfo={includeSshInfo}";

            var collectionContainer = await _remoteHostClient.ExecuteGetCommandAsync
                <CollectionContainer<StorageNode>>(command, _fastOperationRequestTimeoutMs);
            // A null reply or Collection yields an empty list, so this method never returns null.
            var nodes = collectionContainer?.Collection?.ToList() ?? new List<StorageNode>();
            return nodes;
        }

        /// <summary>
        /// A null reply or Collection becomes an empty sequence; otherwise the Collection reference
        /// is returned directly.
        /// </summary>
        public async Task<IEnumerable<StoragePool>> GetStoragePoolsAsync(string nodeId)
        {
            var command = $"/api/v1/pools?nodeId={nodeId}";

            var storagePools = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<StoragePool>>(command, _fastOperationRequestTimeoutMs);
            return storagePools?.Collection ?? Enumerable.Empty<StoragePool>();
        }

        /// <summary>
        /// Posts the disk identities as the request body and returns the profile info as
        /// deserialized, which may be null.
        /// </summary>
        public async Task<AvailabilityProfilesInfo> GetPoolsProfilesAsync(PhysicalDiskIdentity[] disks)
        {
            var command = "/api/v1/pools/profiles";

            return await _remoteHostClient.ExecutePostCommandAsync<AvailabilityProfilesInfo>(command, disks, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Direct POST of the pool identity; the PoolProfile reply is returned as received.
        /// </summary>
        public async Task<PoolProfile> GetPoolProfileBasedAvailableConfigurationsAsync(PoolIdentity poolIdentity)
        {
            var command = "/api/v1/pools/availableConfigurations";

            return await _remoteHostClient.ExecutePostCommandAsync<PoolProfile>(command, poolIdentity, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Virtual volumes are read from the virtualDisks route; a null reply or Collection becomes
        /// an empty sequence.
        /// </summary>
        public async Task<IEnumerable<VirtualVolume>> GetVirtualVolumesAsync(string nodeId)
        {
            var command = $"/api/v1/virtualDisks?nodeId={nodeId}";

            var virtualVolumes = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<VirtualVolume>>(command, _fastOperationRequestTimeoutMs);
            return virtualVolumes?.Collection ?? Enumerable.Empty<VirtualVolume>();
        }

        /// <summary>
        /// Unlike the neighbouring getters, this one returns null rather than an empty sequence
        /// when the reply or its Collection is null.
        /// </summary>
        public async Task<IEnumerable<StorageVolume>> GetStorageVolumesAsync(string nodeId)
        {
            var command = $"/api/v1/volumes?nodeId={nodeId}";
            var volumes = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<StorageVolume>>(command, _fastOperationRequestTimeoutMs);
            return volumes?.Collection;
        }

        /// <summary>
        /// Runs through the task tracker with the 5-minute default timeout.
        /// </summary>
        public Task CreateSimpleVirtualVolumeAsync(VirtualVolumeCreateParams createParams)
        {
            var command = "/api/v1/virtualDisks/simple/create";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, createParams, _defaultTimeoutMs);
        }

        public Task CreateNvmfSimpleVirtualVolumeAsync(NvmfVirtualVolumeCreationParams createNvmfVirtualDiskModel)
        {
            var command = "/api/v1/virtualDisks/swstandalonenvmf/create";
            // Logs the full request body as JSON at Info before sending, built eagerly like the
            // other body logs.
            _logger.Info($"Send POST request to endpoint '{command}' with body '{JsonConvert.SerializeObject(createNvmfVirtualDiskModel)}'");
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, createNvmfVirtualDiskModel, _defaultTimeoutMs);
        }

        public Task DeleteApplianceAsync(DeleteAppliance data)
        {
            // ApplianceId goes into the route and the whole object is also sent as the DELETE
            // body, with only the 7-second timeout.
            var command = $"/api/v1/storage/nodes/{data.ApplianceId}/remove";

            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, data, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Returns the TaskPlainModel produced by the task tracker, allowing up to 15 minutes
        /// (900,000 ms).
        /// </summary>
        public Task<TaskPlainModel> CreatePoolAsync(CreationPoolsParamsModel creationPool)
        {
            var command = $"/api/v1/pools";
            _logger.Info($"Send POST request to endpoint '{command}' with body '{JsonConvert.SerializeObject(creationPool)}'");

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, creationPool, _createPoolrequestTimeoutMs);
        }

        /// <summary>
        /// Creation may wait up to one hour (3,600,000 ms) through the task tracker.
        /// </summary>
        public Task CreateStorageVolumeAsync(CreateVolumesParams createVolumeParams)
        {
            var command = "/api/v1/volumes";
            _logger.Info($"Send POST request to endpoint '{command}' with body '{JsonConvert.SerializeObject(createVolumeParams)}'");

            return _taskTracker.ExecutePostWithTaskValidationAsync(command, createVolumeParams, _oneHourTimeoutMs);
        }

        /// <summary>
        /// Blocking counterpart of GetPhysicalDiskAsync: same route and timeout, but the
        /// synchronous ExecuteGetCommand makes the calling thread wait for the reply. Returns null
        /// when the reply or its Collection is null.
        /// </summary>
        public IEnumerable<PhysicalDisk> GetPhysicalDisk(string nodeId)
        {
            var command = $"/api/v1/disks?nodeId={nodeId}";
            var rgDisks = _remoteHostClient.ExecuteGetCommand<CollectionContainer<PhysicalDisk>>(command, _fastOperationRequestTimeoutMs);

            return rgDisks?.Collection;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the reply or its Collection is null.
        /// </summary>
        public async Task<IEnumerable<PhysicalDisk>> GetPhysicalDiskAsync(string nodeId)
        {
            var command = $"/api/v1/disks?nodeId={nodeId}";
            var rgDisks = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<PhysicalDisk>>(command, _fastOperationRequestTimeoutMs);

            return rgDisks?.Collection;
        }

        /// <summary>
        /// nodeId is not sent; only the rescan parameters go in the body, with the 60-second
        /// timeout.
        /// </summary>
        public Task RescanPhysicalDisksAsync(string nodeId, RescanDisksParams rescanDisksModel)
        {
            var command = "/api/v1/disks/rescan";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, rescanDisksModel, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Wipe runs through the task tracker with the 3-minute (180,000 ms) limit.
        /// </summary>
        public Task WipeDisksAsync(WipeDisksParams wipeDisksParams)
        {
            string command = "/api/v1/disks/wipe";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, wipeDisksParams, _checkDisksStateTimeoutMs);
        }

        /// <summary>
        /// DELETE on the disks collection with the parameters as the body and the same 3-minute
        /// limit as wipe.
        /// </summary>
        public Task DeleteDisksAsync(DeleteDiskParams deleteDisksParams)
        {
            string command = "/api/v1/disks";
            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, deleteDisksParams, _checkDisksStateTimeoutMs);
        }

        /// <summary>
        /// PUT on the pools collection with the 15-minute edit timeout; no result is handed back to
        /// the caller.
        /// </summary>
        public Task EditPoolAsync(EditingPoolParams editingPool)
        {
            var command = $"/api/v1/pools";
            return _taskTracker.ExecutePutWithTaskValidationAsync(command, editingPool, _editPoolTimeoutMs);
        }

        /// <summary>
        /// Same 900,000 ms as editing, through a PUT on the rebuild sub-route.
        /// </summary>
        public Task RebuildPoolAsync(RebuildPoolParams rebuildPoolParams)
        {
            var command = $"/api/v1/pools/rebuild";
            return _taskTracker.ExecutePutWithTaskValidationAsync(command, rebuildPoolParams, _rebuildPoolTimeoutMs);
        }

        /// <summary>
        /// Shares the pools route with CreatePoolAsync and EditPoolAsync, so only the verb, DELETE
        /// here, tells them apart; the TaskPlainModel is returned.
        /// </summary>
        public Task<TaskPlainModel> DeletePoolAsync(DeletePoolParams deletePoolParams)
        {
            var command = $"/api/v1/pools";

            // Delete request with timeout parameter.
            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, deletePoolParams, _editPoolTimeoutMs);
        }

        /// <summary>
        /// DELETE on virtualDisks with the parameters as the body and the 5-minute timeout.
        /// </summary>
        public Task DeleteVirtualVolumeAsync(VirtualVolumeDeleteParamsModel deleteVirtualDiskParams)
        {
            var command = "/api/v1/virtualDisks";
            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, deleteVirtualDiskParams, _defaultTimeoutMs);
        }

        public Task ChangeDiskSizeAsync(VirtualVolumeEditParams virtualVolumeEditParams)
        {
            // The disk ID from the parameters goes into the route and the same object is sent as
            // the POST body, with the 15-minute pool-edit timeout.
            var command = $"/api/v1/virtualDisks/{virtualVolumeEditParams.DiskId}";
            _logger.Info($"Send POST request to endpoint '{command}' with body '{JsonConvert.SerializeObject(virtualVolumeEditParams)}'");
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, virtualVolumeEditParams, _editPoolTimeoutMs);
        }

        /// <summary>
        /// Deletion is given the same one-hour limit as volume creation.
        /// </summary>
        public Task DeleteStorageVolumeAsync(DeleteVolumeParams deleteStorageVolumeParams)
        {
            var command = $"/api/v1/volumes";
            _logger.Info($"Send DELETE request to endpoint '{command}' with body '{JsonConvert.SerializeObject(deleteStorageVolumeParams)}'");
            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, deleteStorageVolumeParams, _oneHourTimeoutMs);
        }

        public async Task<VolumesInfoModel> GetStorageVolumeInfoAsync(GetVolumesInfoModel getVolumesInfo)
        {
            var command = $"/api/v1/volumes/info";
            // Each volume adds its own volume parameter holding NodeId;VolumeId. QueryHelpers puts
            // '?' before the first and '&' before the rest and URL-encodes each value, so two
            // volumes give /api/v1/volumes/info?volume=<n1;v1>&volume=<n2;v2>. An empty Volumes
            // list sends the bare route, and a null one throws from the foreach.
            foreach (var volume in getVolumesInfo.Volumes)
            {
                command = QueryHelpers.AddQueryString(command, "volume", $"{volume.NodeId};{volume.VolumeId}");
            }

            return await _remoteHostClient.ExecuteGetCommandAsync<VolumesInfoModel>(command, _defaultTimeoutMs);
        }

        /// <summary>
        /// Posts the synchronization parameters on the lower-case virtualdisks HA route with the
        /// 60-second timeout.
        /// </summary>
        public Task MarkAsSynchronizeAsync(HaSynchronizationParams syncParams)
        {
            var command = "/api/v1/virtualdisks/ha/markSynchronization";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, syncParams, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Maintenance mode is switched through a POST on the same HA route family, with the
        /// 60-second timeout.
        /// </summary>
        public Task SwitchMaintenanceModeAsync(EditMaintenanceModeParams maintenanceModeParams)
        {
            var command = $"/api/v1/virtualdisks/ha/maintenanceMode";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, maintenanceModeParams, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// DELETE with the parameters as the body and the 60-second timeout.
        /// </summary>
        public Task RemoveOrphanedDeviceAsync(RemoveOrphanedDeviceParams removeOrphanedDeviceParams)
        {
            var command = $"/api/v1/virtualdisks/removeOrphanedDevice";

            // Delete request with timeout parameter.
            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(
                command, removeOrphanedDeviceParams, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// GET on the API root; the reply is deserialized as EnvironmentInfo and returned as
        /// received.
        /// </summary>
        public Task<EnvironmentInfo> GetEnvironmentInfoAsync()
        {
            var command = $"/api/v1";

            return _remoteHostClient.ExecuteGetCommandAsync<EnvironmentInfo>(command, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// The reply is read as a string but not exposed; the returned Task completes when the
        /// request does.
        /// </summary>
        public Task PingAsync()
        {
            var command = $"/api/v1/ping";

            return _remoteHostClient.ExecuteGetCommandAsync<string>(command, _fastOperationRequestTimeoutMs);
        }

        public Task<HostTimeZoneSettingsModel> GetTimeZoneInfoAsync()
        {
            var command = $"/api/v1/servicehost/timeZone";

            return _remoteHostClient.ExecuteGetCommandAsync<HostTimeZoneSettingsModel>(command, _fastOperationRequestTimeoutMs);
        }

        public Task<JoinSettings> GetJoinSettingsAsync()
        {
            var command = $"/api/v1/storage/nodes/joinSettings";

            return _remoteHostClient.ExecuteGetCommandAsync<JoinSettings>(command, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// serviceId goes into the route; the state change is tracked like other operations but
        /// with only the 7-second timeout.
        /// </summary>
        public Task ChangeServiceStateAsync(string serviceId, ChangeSystemServiceStateParams systemServiceStateParams)
        {
            var command = $"/api/v1/servicehost/servicemanager/services/{serviceId}/state";

            return _taskTracker.ExecutePostWithTaskValidationAsync(command, systemServiceStateParams, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// A null reply or Collection becomes an empty sequence.
        /// </summary>
        public async Task<IEnumerable<UserAccessData>> GetUsersAsync(string nodeId)
        {
            var command = $"/api/v1/users?nodeId={nodeId}";
            var users = await _remoteHostClient.ExecuteGetCommandAsync<CollectionContainer<UserAccessData>>(command, _fastOperationRequestTimeoutMs);
            return users?.Collection ?? Enumerable.Empty<UserAccessData>();
        }

        /// <summary>
        /// Returns the tracker's TaskPlainModel, as CreatePrivilegedUserAsync does, while the edit
        /// and remove calls below return a plain Task.
        /// </summary>
        public Task<TaskPlainModel> CreateUserAsync(UserCreationContext creationContext)
        {
            var command = "/api/v1/users/createUser";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, creationContext, _slowOperationRequestTimeoutMs);
        }

        public Task<TaskPlainModel> CreatePrivilegedUserAsync(PrivilegedUserCreationContext creationContext)
        {
            var command = "/api/v1/users/createPrivilegedUser";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, creationContext, _slowOperationRequestTimeoutMs);
        }

        public Task EditUserAsync(UserEditContext editContext)
        {
            var command = "/api/v1/users/editUser";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, editContext, _slowOperationRequestTimeoutMs);
        }

        public Task EditPrivilegedUserAsync(PrivilegedUserEditContext editContext)
        {
            var command = "/api/v1/users/editPrivilegedUser";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, editContext, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// The user identities are posted as the body of a removeUsers POST rather than sent with
        /// DELETE.
        /// </summary>
        public Task RemoveUsersAsync(IEnumerable<UserNodeIdentity> users)
        {
            var command = "/api/v1/users/removeUsers";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, users, _slowOperationRequestTimeoutMs);
        }

        public Task EditUserAccessAsync(UserAccessEditContext editContext)
        {
            var command = "/api/v1/users/access/changeUserAccess";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, editContext, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Deserialized straight into IEnumerable&lt;AccessRole&gt; without a CollectionContainer
        /// wrapper, and returned as received, possibly null.
        /// </summary>
        public Task<IEnumerable<AccessRole>> GetRolesAsync(string nodeId)
        {
            var command = $"/api/v1/users/access/roles?nodeId={nodeId}";

            return _remoteHostClient.ExecuteGetCommandAsync<IEnumerable<AccessRole>>(command, _fastOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Assignment is a PUT on the volumes route with the 60-second timeout.
        /// </summary>
        public Task AssignUserToVolumeAsync(AssignUserToVolumeParams assignContext)
        {
            var command = "/api/v1/volumes/assignUser";
            return _taskTracker.ExecutePutWithTaskValidationAsync(command, assignContext, _slowOperationRequestTimeoutMs);
        }

        public Task ChangeUserSshConfigAsync(SetUserSshParams userSshParams)
        {
            var command = "/api/v1/users/access/changeUserSshAccess";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, userSshParams, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// No timeout is passed, so the tracker's default for that parameter applies.
        /// </summary>
        public Task EditStorageVolumeAsync(EditVolumeParams editVolumeParams)
        {
            var command = "/api/v1/volumes";
            return _taskTracker.ExecutePutWithTaskValidationAsync(command, editVolumeParams);
        }

        /// <summary>
        /// No timeout is passed here either, so the tracker's default applies.
        /// </summary>
        public Task ChangeAccessRightsAsync(ChangeAccessRightsParamsModel changeAccessRightsParams)
        {
            var command = $"/api/v1/virtualDisks/accessRights";
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, changeAccessRightsParams);
        }

        public Task CreateNvmfHaVirtualVolumeAsync(HaNvmfVirtualVolumeCreationParams creationParams)
        {
            var command = $"/api/v1/virtualDisks/swhanvmf/create";

            // Timeout is 60,000 * 6 = 360,000 ms, six minutes.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, creationParams, _slowOperationRequestTimeoutMs * 6);
        }

        /// <summary>
        /// Partner creation waits up to 180,000 ms, the same as the other Nvmf partner calls below.
        /// </summary>
        public Task CreateNvmfHaPartnerAsync(NvmfHaDeviceCreationParams haPartner)
        {
            var command = $"/api/v1/virtualDisks/swhanvmf/createPartner";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, haPartner, _checkDisksStateTimeoutMs);
        }

        public Task AddPartnerToHaNvmfVirtualDiskAsync(AddNvmfPartnerParams addPartnerParams)
        {
            var command = $"/api/v1/virtualDisks/ha/addNvmfPartner";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, addPartnerParams, _checkDisksStateTimeoutMs);
        }

        public Task RemoveNvmfHaPartnerAsync(NvmfHaPartnerDeletionParams haPartnerDeletionParams)
        {
            var command = $"/api/v1/virtualDisks/swhanvmf/removePartner";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, haPartnerDeletionParams, _checkDisksStateTimeoutMs);
        }

        /// <summary>
        /// DELETE with the 100-second partner-removal limit, unlike RemoveNvmfHaPartnerAsync, which
        /// removes through a POST with 180 seconds.
        /// </summary>
        public Task RemoveHaPartnerAsync(HaPartnerDeleteParams haPartnerDeleteParams)
        {
            var command = $"/api/v1/virtualdisks/ha/removePartner";

            // Delete request with timeout parameter.
            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, haPartnerDeleteParams, _removePartnerTimeoutMs);
        }

        /// <summary>
        /// Channel changes for HA virtual disks and for Nvmf partners both use the 180,000 ms
        /// limit.
        /// </summary>
        public Task ChangeHaCommunicationChannelsAsync(HaCommunicationChannelsConfig haChannelsConfig)
        {
            var command = $"/api/v1/virtualDisks/ha/changeChannels";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, haChannelsConfig, _checkDisksStateTimeoutMs);
        }

        public Task ChangeNvmfPartnerChannelsAsync(PartnerHaCommunicationChannelsConfig haChannelsConfig)
        {
            var command = $"/api/v1/virtualDisks/ha/changeNvmfPartnerChannels";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, haChannelsConfig, _checkDisksStateTimeoutMs);
        }

        public Task PrepareSpdkEnvironmentAsync()
        {
            var command = "/api/v1/virtualDisks/swhanvmf/prepareSpdkEnvironment";

            // Posts a null body, so the route alone selects the action.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, null, _slowOperationRequestTimeoutMs);
        }

        public Task SetNvmfHaHeartbeatPolicyAsync(NvmfHaSetHeartbeatPolicyParams heartbeatParams)
        {
            var command = "/api/v1/virtualDisks/swhanvmf/setHeartbeatPolicy";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, heartbeatParams, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// Direct POST without task tracking; the ValidateNodesResult is returned as received.
        /// </summary>
        public Task<ValidateNodesResult> ValidateNodesAsync(HaValidateConfigParams validateConfigParams)
        {
            var command = "/api/v1/virtualdisks/ha/validateNodes";

            return _remoteHostClient.ExecutePostCommandAsync<ValidateNodesResult>(
                command, validateConfigParams, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// A null reply or Collection becomes an empty sequence.
        /// </summary>
        public async Task<IEnumerable<VTLDeviceModel>> GetVTLDevicesAsync(string nodeId)
        {
            var command = $"/api/v1/vtl?nodeId={nodeId}";

            var vtls = await _remoteHostClient.
                ExecuteGetCommandAsync<CollectionContainer<VTLDeviceModel>>(
                    command, _fastOperationRequestTimeoutMs);

            return vtls?.Collection ?? Enumerable.Empty<VTLDeviceModel>();
        }

        /// <summary>
        /// Posts to the vtl collection through the task tracker with the 60-second timeout.
        /// </summary>
        public Task CreateVTLDevice(CreateVTLDeviceParams createVTLDeviceParams)
        {
            var command = $"/api/v1/vtl";

            return _taskTracker.ExecutePostWithTaskValidationAsync(command, createVTLDeviceParams, _slowOperationRequestTimeoutMs);
        }

        public Task DeleteVTLDevice(string nodeId, string vtlId, bool removeData)
        {
            var command = $"/api/v1/vtl/{vtlId}";

            // Only nodeId and removeData travel in the body; the VTL ID is carried in the route.
            var param = new DeleteVTLDeviceParams()
            {
                NodeId = nodeId,
                RemoveData = removeData
            };

            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, param, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// The VTL ID is in the route; adding tapes is a POST on the tapes sub-route, while the
        /// move and write-protect calls below are PUTs on tape sub-routes.
        /// </summary>
        public Task AddVtlTape(string vtlId, AddVTLTapeParams addVTLTapeParams)
        {
            var command = $"/api/v1/vtl/{vtlId}/tapes";

            return _taskTracker.ExecutePostWithTaskValidationAsync(command, addVTLTapeParams, _slowOperationRequestTimeoutMs);
        }

        public Task MoveVtlTape(string vtlId, MoveVTLTapeInfo moveVTLTapeInfo)
        {
            var command = $"/api/v1/vtl/{vtlId}/tape/move";

            return _taskTracker.ExecutePutWithTaskValidationAsync(command, moveVTLTapeInfo, _slowOperationRequestTimeoutMs);
        }

        public Task WriteProtectOfTape(string vtlId, WriteProtectTapeInfo writeProtectTapeModel)
        {
            var command = $"/api/v1/vtl/{vtlId}/tape/writeProtect";

            return _taskTracker.ExecutePutWithTaskValidationAsync(command, writeProtectTapeModel, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// DELETE on the same tapes sub-route used for adding, with the tape info as the body.
        /// </summary>
        public Task DeleteVtlTapes(string vtlId, DeleteVtlTapeInfo deleteVtlTapeInfo)
        {
            var command = $"/api/v1/vtl/{vtlId}/tapes";

            return _taskTracker.ExecuteDeleteWithTaskValidationAsync(command, deleteVtlTapeInfo, _slowOperationRequestTimeoutMs);
        }

        /// <summary>
        /// PUT through the task tracker with the 5-minute limit.
        /// </summary>
        public Task UpdateStorageData(UpdateDataConfig updateDataConfig)
        {
            var command = $"/api/v1/managedAppliances/updateStorageData";

            return _taskTracker.ExecutePutWithTaskValidationAsync(command, updateDataConfig, _defaultTimeoutMs);
        }

        /// <summary>
        /// Direct POST without task tracking; the LockIdentity reply is returned as received, with
        /// the 5-minute limit.
        /// </summary>
        public Task<LockIdentity> AcquireLockAsync(LockDescriptor lockDescriptor)
        {
            var command = $"/api/v1/managedAppliances/acquireLock";
            return _remoteHostClient.ExecutePostCommandAsync<LockIdentity>(command, lockDescriptor, _defaultTimeoutMs);
        }

        public Task ReleaseLockAsync(string lockUid)
        {
            var command = $"/api/v1/managedAppliances/releaseLock/{lockUid}";
            // Counterpart of AcquireLockAsync on the same managedAppliances route: the lock UID is
            // in the route, the body is null, and the timeout is passed by name.
            return _remoteHostClient.ExecuteDeleteCommandAsync(command, null, timeoutMs: _defaultTimeoutMs);
        }

        public Task PutCommunicationEventAsync(EventMessage eventMessage)
        {
            var command = $"/api/v1/communicationEvents/putExternalEvent";
            // Posts the event message through the task tracker with the 5-minute limit.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, eventMessage, _defaultTimeoutMs);
        }

        /// <summary>
        /// Takes the same VirtualVolumeCreateParams type as CreateSimpleVirtualVolumeAsync but
        /// posts to ha/create with the 150-second limit.
        /// </summary>
        public Task CreateHaVirtualDiskAsync(VirtualVolumeCreateParams virtualVolumeCreateParams)
        {
            var command = $"/api/v1/virtualDisks/ha/create";

            // Post request with timeout parameter.
            return _taskTracker.ExecutePostWithTaskValidationAsync(command, virtualVolumeCreateParams, _createHaVirtualVolumeTimeoutMs);
        }

        /// <summary>
        /// Returns the tracker's TaskPlainModel, allowing up to 120 seconds.
        /// </summary>
        public Task<TaskPlainModel> AddHaPartnerAsync(HaPartnerAddParams addParams)
        {
            var command = $"/api/v1/virtualDisks/ha/addPartner";

            return _taskTracker.ExecutePostWithTaskValidationAsync(command, addParams, _addHaPartnerTimeoutMs);
        }
    }
}
