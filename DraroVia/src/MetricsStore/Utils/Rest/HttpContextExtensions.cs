/*
 * Helpers on HttpContext: a test for local connections based on the connection's addresses, and
 * extraction of the username from the authenticated user's "sub" claim.
 */
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;
using DraroVia.Common.InterfaceProvider.Rest;

namespace MetricsStore.Utils.Rest;

public static class HttpContextExtensions
{
    public static bool IsLocalIp(this HttpContext context)
    {
        ConnectionInfo connection = context.Connection;
        if (connection.RemoteIpAddress is not null)
        {
            return connection.LocalIpAddress is not null
                ? connection.RemoteIpAddress.Equals(connection.LocalIpAddress)
                : IPAddress.IsLoopback(connection.RemoteIpAddress);
        }

        // With no remote address, the connection counts as local only when the local address is
        // also missing.
        return connection.RemoteIpAddress is null && connection.LocalIpAddress is null;
    }

    /// <summary>
    /// Trying to get token subclaim with username in it.
    /// </summary>
    /// <exception cref="BaseRestApiException"></exception>
    public static string GetTokenUsername(this HttpContext context)
    {
        // The claim type is matched case-sensitively, and a missing or empty "sub" value throws.
        string tokenUsername = context.User.Claims.FirstOrDefault(c => c.Type.Equals("sub"))?.Value;
        if (string.IsNullOrEmpty(tokenUsername))
        {
            throw new BaseRestApiException("Bearer token must include subclaim with username in it.");
        }

        return tokenUsername;
    }
}
