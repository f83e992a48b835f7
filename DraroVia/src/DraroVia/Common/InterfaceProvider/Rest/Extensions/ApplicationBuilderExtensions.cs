/*
 * Adds two ASP.NET Core middlewares: one logs each request after it completes, and the other turns
 * exceptions thrown further down the pipeline into a JSON error response. Middleware registered
 * first wraps the later ones, so calling UseRequestLogging before UseExceptionMiddleware lets the
 * log show the error status that the latter writes.
 */
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using DraroVia.Common.Log;
using DraroVia.Utils.Serialization;

namespace DraroVia.Common.InterfaceProvider.Rest.Extensions
{
    public static class ApplicationBuilderExtensions
    {
        /// <summary>
        /// The logger is named after this class, because the caller found on the stack is this
        /// class's static initializer.
        /// </summary>
        private static readonly NLog.Logger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Logs every HTTP request with its response status and duration
        /// </summary>
        public static IApplicationBuilder UseRequestLogging(this IApplicationBuilder app)
        {
            return app.Use(async (context, next) =>
            {
                var watch = Stopwatch.StartNew();
                try
                {
                    await next();
                }
                finally
                {
                    // Runs in finally, so a request that throws is still logged, with whatever
                    // status the response holds at that moment.
                    _logger.Info("HTTP {0} {1}{2} from {3} responded {4} in {5} ms", context.Request.Method, context.Request.Path,
                        context.Request.QueryString, context.Connection.RemoteIpAddress, context.Response.StatusCode, watch.ElapsedMilliseconds);
                }
            });
        }

        /// <summary>
        /// Turns unhandled exceptions into an <see cref="Data.Model.Platform.ErrorModel"/> response:
        /// the status of an <see cref="IRestApiException"/>, otherwise 500
        /// </summary>
        public static IApplicationBuilder UseExceptionMiddleware(this IApplicationBuilder app)
        {
            return app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Request {0} {1} failed.", context.Request.Method, context.Request.Path);
                    // Once the headers are sent, the status and body can no longer be replaced, so
                    // the exception is rethrown to the server.
                    if (context.Response.HasStarted)
                        throw;

                    var restException = ex as IRestApiException;
                    int statusCode = restException?.StatusCode ?? StatusCodes.Status500InternalServerError;
                    // Example: an InvalidOperationException carries no status, so the response is
                    // 500 with a default error built from its message.
                    var error = restException?.Error ?? ErrorCodeMapper.ToDefaultError(statusCode, ex.Message);

                    context.Response.Clear();
                    context.Response.StatusCode = statusCode;
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(JsonSerializationHelper.ToJsonNew(error));
                }
            });
        }
    }
}
