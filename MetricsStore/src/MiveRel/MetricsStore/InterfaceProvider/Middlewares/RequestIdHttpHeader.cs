using RestSharp;
using System;
using System.Linq;

namespace MiveRel.MetricsStore.InterfaceProvider.Middlewares
{
    // Defines the Request ID HTTP request header.
    internal static class RequestIdHttpHeader
    {
        // The HTTP request header name.
        public const string HeaderName = "X-Request-ID";

        // Generates a random Request ID.
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString();
        }

        // Adds or updates the HTTP request header with a new Request ID.
        // If the argument is null, a random generated ID is used.
        public static string AddOrUpdateRequestIdHeader(this RestRequest request, string? id = null)
        {
            // Empty or whitespace ids are replaced too, not only null.
            if (string.IsNullOrWhiteSpace(id))
            {
                id = GenerateId();
            }

            // Replaces an existing header of the same name instead of adding a second one.
            request.AddOrUpdateParameter(HeaderName, id, ParameterType.HttpHeader);
            return id;
        }

        // Tries to retrieves a Request ID from the HTTP request header.
        public static bool TryGetRequestId(this RestRequest request, out string? requestId)
        {
            // Header names match case-insensitively. A null request, or a header value that is not
            // a string, yields false.
            Parameter? header = request?.Parameters?.FirstOrDefault((i) => i.Type == ParameterType.HttpHeader && HeaderName.Equals(i.Name, StringComparison.OrdinalIgnoreCase));
            requestId = header?.Value as string;

            return requestId != null;
        }
    }
}
