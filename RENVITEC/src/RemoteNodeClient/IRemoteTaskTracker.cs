/*
 * Declares helpers that send a POST, PUT or DELETE request expected to start a remote task and
 * return that task's model. Each verb comes in three forms, plain, Raw and WithTaskValidation, all
 * with the same signature and an optional wait timeout that defaults to null.
 */
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Task;

namespace RemoteNodeClient
{
    public interface IRemoteTaskTracker
    {
        Task<TaskPlainModel> ExecutePostTaskAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecutePutTaskAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecuteDeleteTaskAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecutePostTaskRaw(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecutePutTaskRaw(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecuteDeleteTaskRaw(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecutePostWithTaskValidationAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecutePutWithTaskValidationAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        Task<TaskPlainModel> ExecuteDeleteWithTaskValidationAsync(string endpointRoute, object data, int? waitTaskTimeoutMs = null);

        /// <summary>
        /// Gives a success verdict for a task model, usable on results from any of the forms above.
        /// </summary>
        bool IsTaskSuccessfully(TaskPlainModel task);
    }
}
