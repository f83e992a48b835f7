/*
 * Runs long operations on a partner node. A POST, PUT or DELETE answers with a task record, which
 * is polled once a second until its status leaves InProgress or the wait timeout passes. The typed
 * variants let the host client deserialize the reply. The Raw variants parse the body with
 * Newtonsoft themselves through ReadTask. Only ExecutePostTaskAsync calls the host client
 * asynchronously; the PUT, DELETE and Raw variants run a blocking client call on the thread pool
 * through SendAndWaitAsync. The WithTaskValidation variants also throw
 * FailedPartnerCommandException unless the final status is Success or Warning. Each HTTP call has
 * a one-minute timeout of its own, separate from the overall wait.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using DraroVia.Common.Log;
using RemoteNodeClient.Exceptions;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;
using RestSharp;

namespace RemoteNodeClient
{
    /// <summary>
    /// Sends a request that starts a task on the partner node, then polls GET /api/v1/tasks/{id} until the task ends.
    /// </summary>
    public class RemoteTaskTracker : IRemoteTaskTracker
    {
        /// <summary>
        /// Applies to each single HTTP request, both the starting call and every poll.
        /// </summary>
        private const int _requestTimeoutMs = 1000 * 60;          // one minute
        /// <summary>
        /// 1000 × 60 × 5 = 300000 ms, used when the caller passes null.
        /// </summary>
        private const int _defaultWaitTaskTimeoutMs = 1000 * 60 * 5; // 5 minutes
        /// <summary>
        /// Pause between status polls.
        /// </summary>
        private const int _pollIntervalMs = 1000;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly IRemoteHostClient _remoteHostClient;

        public RemoteTaskTracker(IRemoteHostClient remoteHostClient)
        {
            _remoteHostClient = remoteHostClient;
        }

        /// <summary>
        /// Awaits the client's asynchronous POST directly, unlike the other verbs.
        /// </summary>
        public async Task<TaskPlainModel> ExecutePostTaskAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null)
        {
            var task = await _remoteHostClient.ExecutePostCommandAsync<TaskPlainModel>(endpointRoute, data, _requestTimeoutMs);
            return await WaitTaskAsync(task, waitTaskTimeoutMs);
        }

        public Task<TaskPlainModel> ExecutePutTaskAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            SendAndWaitAsync(() => _remoteHostClient.ExecutePutCommand<TaskPlainModel>(endpointRoute, data, _requestTimeoutMs), waitTaskTimeoutMs);

        public Task<TaskPlainModel> ExecuteDeleteTaskAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            SendAndWaitAsync(() => _remoteHostClient.ExecuteDeleteCommand<TaskPlainModel>(endpointRoute, data, _requestTimeoutMs), waitTaskTimeoutMs);

        /// <summary>
        /// ReadTask parses the raw body, so an empty reply yields a null task.
        /// </summary>
        public Task<TaskPlainModel> ExecutePostTaskRaw(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            SendAndWaitAsync(() => ReadTask(_remoteHostClient.ExecutePostCommandRaw(endpointRoute, data, _requestTimeoutMs)), waitTaskTimeoutMs);

        public Task<TaskPlainModel> ExecutePutTaskRaw(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            SendAndWaitAsync(() => ReadTask(_remoteHostClient.ExecutePutCommandRaw(endpointRoute, data, _requestTimeoutMs)), waitTaskTimeoutMs);

        public Task<TaskPlainModel> ExecuteDeleteTaskRaw(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            SendAndWaitAsync(() => ReadTask(_remoteHostClient.ExecuteDeleteCommandRaw(endpointRoute, data, _requestTimeoutMs)), waitTaskTimeoutMs);

        /// <summary>
        /// Waits for the task and then throws if it did not end in Success or Warning.
        /// </summary>
        public async Task<TaskPlainModel> ExecutePostWithTaskValidationAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            Validate(endpointRoute, await ExecutePostTaskAsync(endpointRoute, data, waitTaskTimeoutMs));

        public async Task<TaskPlainModel> ExecutePutWithTaskValidationAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            Validate(endpointRoute, await ExecutePutTaskAsync(endpointRoute, data, waitTaskTimeoutMs));

        public async Task<TaskPlainModel> ExecuteDeleteWithTaskValidationAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null) =>
            Validate(endpointRoute, await ExecuteDeleteTaskAsync(endpointRoute, data, waitTaskTimeoutMs));

        /// <summary>
        /// Warning counts as success. A null task, or one still InProgress, does not.
        /// </summary>
        public bool IsTaskSuccessfully(TaskPlainModel task)
        {
            return task != null && (task.Status == TaskStatusType.Success || task.Status == TaskStatusType.Warning);
        }

        private async Task<TaskPlainModel> SendAndWaitAsync(Func<TaskPlainModel> send, int? waitTaskTimeoutMs)
        {
            // Task.Run moves the blocking client call off the caller's thread before waiting.
            var task = await Task.Run(send);
            return await WaitTaskAsync(task, waitTaskTimeoutMs);
        }

        private static TaskPlainModel ReadTask(RestResponse response)
        {
            // A blank body gives null. Otherwise the Status string, such as "inProgress", maps
            // through the enum's StringEnumConverter.
            return string.IsNullOrWhiteSpace(response.Content) ? null : JsonConvert.DeserializeObject<TaskPlainModel>(response.Content);
        }

        private async Task<TaskPlainModel> WaitTaskAsync(TaskPlainModel task, int? waitTaskTimeoutMs)
        {
            // With no task or no id there is nothing to poll, so the task is returned as is, even
            // if it is still InProgress.
            if (string.IsNullOrEmpty(task?.Id))
            {
                _logger.Warn($"Partner node '{_remoteHostClient.Ip}' returned no task to track.");
                return task;
            }

            // A null argument gives 300 s, and 10000 gives 10 s.
            var timeout = TimeSpan.FromMilliseconds(waitTaskTimeoutMs ?? _defaultWaitTaskTimeoutMs);
            var stopWatch = Stopwatch.StartNew();
            // A task that already finished in the first reply is returned without any poll.
            while (task.Status == TaskStatusType.InProgress)
            {
                // The check runs before each pause and includes request time. With a 3000 ms
                // timeout and quick replies, about three polls run before the next check throws.
                if (stopWatch.Elapsed >= timeout)
                {
                    _logger.Error($"Task '{task.Id}' on partner node '{_remoteHostClient.Ip}' did not end in {timeout.TotalSeconds} sec. [Progress: {task.Progress}]");
                    throw new TimeoutException($"Task '{task.Id}' on partner node '{_remoteHostClient.Ip}' did not end in {timeout.TotalSeconds} sec.");
                }

                await Task.Delay(_pollIntervalMs);
                // "?? task" keeps the last known state when a poll returns null, so the loop keeps
                // trying until the timeout.
                task = await _remoteHostClient.ExecuteGetCommandAsync<TaskPlainModel>($"/api/v1/tasks/{task.Id}", _requestTimeoutMs) ?? task;
                _logger.Debug($"Task '{task.Id}': status {task.Status}, progress {task.Progress}.");
            }

            _logger.Info($"Task '{task.Id}' ended. [Status: {task.Status}, StatusCode: {task.StatusCode}, Duration: {task.Duration}]");
            return task;
        }

        private TaskPlainModel Validate(string endpointRoute, TaskPlainModel task)
        {
            if (!IsTaskSuccessfully(task))
            {
                // The null-conditional operators keep the message buildable when the task itself
                // is null.
                throw new FailedPartnerCommandException($"Partner node '{_remoteHostClient.Ip}' failed the task of '{endpointRoute}'. [Task: {task?.Id}, Status: {task?.Status}, StatusCode: {task?.StatusCode}]");
            }

            return task;
        }
    }
}
