/*
 * Request pipeline middleware that writes Debug log lines when a request carrying the X-Request-ID
 * header starts, finishes or throws; any other request is simply passed on. The extension method
 * registers it. Only middleware added after it runs inside its await, so its position in the
 * pipeline decides what its log lines cover.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Primitives;
using NLog;
using DraroVia.Common.Log;
using System;
using System.Threading.Tasks;

namespace MiveRel.MetricsStore.InterfaceProvider.Middlewares
{
    // Definition of the middleware to get the 'X-Request-ID' HTTP-header.
    internal sealed class HttpRequestIdMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public HttpRequestIdMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext httpContext)
        {
            StringValues requestId = StringValues.Empty;
            // This short-circuits: with Debug logging off the header is never read, so nothing is
            // logged even for requests that carry it.
            bool hasRequestId = _logger.IsDebugEnabled && httpContext.Request.Headers.TryGetValue(RequestIdHttpHeader.HeaderName, out requestId);

            string method = "";
            string url = "";
            string reqId = "";
            string remoteIP = "";
            int remotePort = -1;

            if (hasRequestId)
            {
                // The values are captured before calling next, so the finished and failed lines
                // report the request as it arrived. RemoteIpAddress can be null, which leaves
                // remoteIP null.
                method = httpContext.Request.Method;
                url = httpContext.Request.GetDisplayUrl();
                reqId = requestId.ToString();
                remoteIP = httpContext.Connection.RemoteIpAddress?.ToString();
                remotePort = httpContext.Connection.RemotePort;

                _logger.Debug("HTTP request started [method: '{0}', url: '{1}', requestId: '{2}', remoteIP: '{3}:{4}']", method, url, reqId, remoteIP, remotePort);
            }

            try
            {
                await _next(httpContext);

                if (hasRequestId)
                {
                    _logger.Debug("HTTP request finished [method: '{0}', url: '{1}', requestId: '{2}', remoteIP: '{3}:{4}']", method, url, reqId, remoteIP, remotePort);
                }
            }
            catch (Exception ex) when (hasRequestId)
            {
                _logger.Debug("HTTP request failed [method: '{0}', url: '{1}', requestId: '{2}', , remoteIP: '{3}:{4}', error: '{5}']", method, url, reqId, remoteIP, remotePort, ex.Message);
                throw;
            }
        }
    }

    public static class HttpRequestIdMiddlewareExtensions
    {
        public static IApplicationBuilder UseHttpRequestIdMiddleware(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<HttpRequestIdMiddleware>();
        }
    }
}
