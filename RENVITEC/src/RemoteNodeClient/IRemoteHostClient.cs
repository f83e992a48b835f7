/*
 * Declares the low-level HTTP client for one remote host, exposing its address and GET, POST, PUT
 * and DELETE calls against an endpoint route with an optional per-call timeout in milliseconds.
 * Generic variants return a typed result, Raw variants return the RestSharp response for the
 * caller to inspect, and void variants return nothing.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace RemoteNodeClient
{
    public interface IRemoteHostClient
    {
        string Ip { get; }

        T ExecutePostCommand<T>(string endpointRoute, object data, int? timeoutMs);

        Task<T> ExecutePostCommandAsync<T>(string endpointRoute, object data, int? timeoutMs);

        Task ExecutePostCommandAsync(string endpointRoute, object data, int? timeoutMs);

        RestResponse ExecutePostCommandRaw(string endpointRoute, object data, int? timeoutMs);

        void ExecutePostCommand(string endpointRoute, object data, int? timeoutMs);

        void ExecuteDeleteCommand(string endpointRoute, object data, int? timeoutMs);

        Task ExecuteDeleteCommandAsync(string endpointRoute, object data, int? timeoutMs);

        T ExecuteDeleteCommand<T>(string endpointRoute, object data, int? timeoutMs);

        RestResponse ExecuteDeleteCommandRaw(string endpointRoute, object data, int? timeoutMs);

        T ExecutePutCommand<T>(string endpointRoute, object data, int? timeoutMs);

        RestResponse ExecutePutCommandRaw(string endpointRoute, object data, int? timeoutMs);

        /// <summary>
        /// GET calls take no request body, unlike the other verbs.
        /// </summary>
        T ExecuteGetCommand<T>(string endpointRoute, int? timeoutMs);

        Task<T> ExecuteGetCommandAsync<T>(string endpointRoute, int? timeoutMs);

        RestResponse ExecuteGetCommandRaw(string endpointRoute, int? timeoutMs);
    }
}
