/*
 * An exception that carries the HTTP status, plus a static helper that sends a bodyless POST
 * synchronously over one process-wide HttpClient and deserializes the JSON reply.
 */
using System;
using System.Net.Http;
using System.Collections.Specialized;
using System.Net;
using Newtonsoft.Json;

namespace DraroVia.Utils.Communication
{
    public class RestApiException : Exception
    {
        public RestApiException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// JSON requests over HTTP(S).
    /// </summary>
    public static class RestClient
    {
        private static readonly HttpClient s_client = new HttpClient();

        /// <summary>
        /// POSTs to <paramref name="baseUrl"/> + <paramref name="path"/> with the headers and returns the JSON reply as <typeparamref name="T"/>.
        /// </summary>
        public static T POST<T>(string baseUrl, string path, NameValueCollection headers)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + path);
            foreach (string name in headers)
                request.Headers.TryAddWithoutValidation(name, headers[name]);

            using var response = s_client.Send(request);
            // The body is read before the status check so a failure message can include the
            // server's reply.
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                throw new RestApiException($"POST {request.RequestUri} failed: {(int)response.StatusCode} {body}", response.StatusCode);

            return JsonConvert.DeserializeObject<T>(body);
        }
    }
}
