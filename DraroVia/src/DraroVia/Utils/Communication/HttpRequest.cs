/*
 * Thin sync and async wrappers for GET, POST, PUT, DELETE and PATCH. Every method builds its
 * request through CreateRequest and runs it on this instance's single RestSharp client.
 * CreateRequest adds an optional timeout, a bearer Authorization header when a token is given, and
 * a JSON body when data is not null. Typed replies are turned into T by the nested serializer, and
 * an empty reply gives default(T).
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;

namespace DraroVia.Utils.Communication
{
    /// <summary>
    /// JSON requests over HTTP(S) with a bearer token. Bodies and replies go through Newtonsoft.Json,
    /// which the REST models are annotated for. Nodes carry self-signed certificates: any server certificate is accepted.
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// One client per HttpRequest instance, reused for all of its calls.
        /// </summary>
        private readonly RestSharp.RestClient _client = new RestSharp.RestClient(
            new RestClientOptions { RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => true },
            configureSerialization: s => s.UseSerializer(() => new NewtonsoftJsonSerializer()));

        /// <summary>
        /// RestSharp reports HTTP and transport errors in the returned response by default, so
        /// callers check its status and ErrorException.
        /// </summary>
        public RestResponse<T> Post<T>(string url, object data, string authToken, int? timeoutMs) => _client.Execute<T>(CreateRequest(url, Method.Post, data, authToken, timeoutMs));

        public Task<RestResponse<T>> PostAsync<T>(string url, object data, string authToken, int? timeoutMs) => _client.ExecuteAsync<T>(CreateRequest(url, Method.Post, data, authToken, timeoutMs));

        public RestResponse Post(string url, object data, string authToken, int? timeoutMs) => _client.Execute(CreateRequest(url, Method.Post, data, authToken, timeoutMs));

        public Task<RestResponse> PostAsync(string url, object data, string authToken, int? timeoutMs) => _client.ExecuteAsync(CreateRequest(url, Method.Post, data, authToken, timeoutMs));

        public RestResponse<T> Put<T>(string url, object data, string authToken, int? timeoutMs) => _client.Execute<T>(CreateRequest(url, Method.Put, data, authToken, timeoutMs));

        public RestResponse Put(string url, object data, string authToken, int? timeoutMs) => _client.Execute(CreateRequest(url, Method.Put, data, authToken, timeoutMs));

        public RestResponse<T> Delete<T>(string url, object data, string authToken, int? timeoutMs) => _client.Execute<T>(CreateRequest(url, Method.Delete, data, authToken, timeoutMs));

        public RestResponse Delete(string url, object data, string authToken, int? timeoutMs) => _client.Execute(CreateRequest(url, Method.Delete, data, authToken, timeoutMs));

        public Task<RestResponse> DeleteAsync(string url, object data, string authToken, int? timeoutMs) => _client.ExecuteAsync(CreateRequest(url, Method.Delete, data, authToken, timeoutMs));

        public RestResponse Patch(string url, object data, string authToken, int? timeoutMs) => _client.Execute(CreateRequest(url, Method.Patch, data, authToken, timeoutMs));

        public RestResponse<T> Get<T>(string url, string authToken, int? timeoutMs) => _client.Execute<T>(CreateRequest(url, Method.Get, null, authToken, timeoutMs));

        public Task<RestResponse<T>> GetAsync<T>(string url, string authToken, int? timeoutMs) => _client.ExecuteAsync<T>(CreateRequest(url, Method.Get, null, authToken, timeoutMs));

        public RestResponse Get(string url, string authToken, int? timeoutMs) => _client.Execute(CreateRequest(url, Method.Get, null, authToken, timeoutMs));

        private static RestRequest CreateRequest(string url, Method method, object data, string authToken, int? timeoutMs)
        {
            var request = new RestRequest(url, method);
            // Without a timeout the client's default applies.
            if (timeoutMs.HasValue)
            {
                request.Timeout = TimeSpan.FromMilliseconds(timeoutMs.Value);
            }

            // A null or empty token sends the request without an Authorization header.
            if (!string.IsNullOrEmpty(authToken))
            {
                request.AddHeader("Authorization", "Bearer " + authToken);
            }

            // Null data sends no body, as with every Get overload.
            if (data != null)
            {
                request.AddJsonBody(data);
            }

            return request;
        }

        private class NewtonsoftJsonSerializer : IRestSerializer, ISerializer, IDeserializer
        {
            public ContentType ContentType { get; set; } = ContentType.Json;

            public ISerializer Serializer => this;

            public IDeserializer Deserializer => this;

            public string[] AcceptedContentTypes => ContentType.JsonAccept;

            /// <summary>
            /// Matches any content type ending in "json", for example "application/json" and
            /// "application/problem+json".
            /// </summary>
            public SupportsContentType SupportsContentType => contentType => contentType.Value.EndsWith("json", StringComparison.OrdinalIgnoreCase);

            public DataFormat DataFormat => DataFormat.Json;

            /// <summary>
            /// A null object serializes to a null body string.
            /// </summary>
            public string Serialize(object obj) => obj == null ? null : JsonConvert.SerializeObject(obj);

            public string Serialize(Parameter bodyParameter) => Serialize(bodyParameter.Value);

            /// <summary>
            /// An empty reply gives default(T), for example null for a class or 0 for int, instead
            /// of a parse error.
            /// </summary>
            public T Deserialize<T>(RestResponse response) => string.IsNullOrEmpty(response.Content) ? default : JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
