/*
 * Sends authenticated HTTPS requests to one remote host and turns each reply into typed data, a
 * raw response or an exception. Each public Execute method wraps a private Send method in a
 * delegate and passes it to an ExecuteRequest helper. The helper runs the delegate, runs it once
 * more after refreshing the token if the host answered 401, and then checks the status. Send
 * methods build the URL from the stored address, read the current token from the shared generator,
 * call the singleton HttpRequest and log the result and elapsed time. A reply with a failing
 * status is mapped by RetrieveInnerException to an exception, which ThrowResultException converts
 * into one of the client's own exception types.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using Newtonsoft.Json;
using System.Text;
using System.Threading.Tasks;
using NLog;
using DraroVia.Common.Log;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using RemoteNodeClient.Exceptions;
using RestSharp;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Attributes;
using DraroVia.Utils;
using DraroVia.Utils.Communication;
using DraroVia.Utils.Serialization;
using System.Diagnostics;

namespace RemoteNodeClient
{
    /// <summary>
    /// Each instance keeps one host address and one token generator for its whole lifetime, so
    /// every request it makes goes to that host and takes its token from that generator.
    /// </summary>
    public class RemoteHostClient : IRemoteHostClient
    {
        #region private fields
        /// <summary>
        /// All requests of this instance share it. Its Token is read before each send, and
        /// RefreshToken is called when a reply comes back 401, so a refresh made by one call is
        /// seen by every later call.
        /// </summary>
        private ITokenGenerator _authTokenGenerator;
        private ILogger _logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Concatenated as is into the URL authority, so a value of the form host:port also ends up
        /// in the URL unchanged.
        /// </summary>
        private string _remoteHostAddress;
        #endregion
        #region public properties

        /// <summary>
        /// ThrowResultException also passes this value into PartnerConnectionException, so socket
        /// failures name the host they failed on.
        /// </summary>
        public string Ip => _remoteHostAddress;
        #endregion

        /// <summary>
        /// Neither argument is checked here; a null generator only fails at the first request, when
        /// GetAuthToken reads Token.
        /// </summary>
        public RemoteHostClient(ITokenGenerator authTokenGenerator, string ip)
        {
            _authTokenGenerator = authTokenGenerator;
            _remoteHostAddress = ip;
        }

        /// <summary>
        /// Returns the deserialized body when the status is 200, 201, 202 or 204, and throws
        /// otherwise. A delegate is passed on instead of a finished response so that the 401 path
        /// can send the whole request again, reading the token anew.
        /// </summary>
        public T ExecutePostCommand<T>(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse<T>> request = delegate () {return SendPostRequest<T>(endpointRoute, data, timeoutMs); };

            return ExecuteRequest(request);
        }

        /// <summary>
        /// A Func is passed rather than a started Task because a Task holds a single result;
        /// calling the Func again on 401 starts a new request.
        /// </summary>
        public Task<T> ExecutePostCommandAsync<T>(string endpointRoute, object data, int? timeoutMs)
        {
            Func<Task<RestResponse<T>>> request = delegate () { return SendPostRequestAsync<T>(endpointRoute, data, timeoutMs); };

            return ExecuteRequestAsync(request);
        }

        /// <summary>
        /// Completes without a value once the status is accepted; a failing status surfaces as an
        /// exception when the returned task is awaited.
        /// </summary>
        public Task ExecutePostCommandAsync(string endpointRoute, object data, int? timeoutMs)
        {
            Func<Task<RestResponse>> request = delegate () { return SendPostRequestAsync(endpointRoute, data, timeoutMs); };

            return ExecuteRequestAsync(request);
        }

        /// <summary>
        /// Raw variants still throw on failing statuses. They differ only in returning the whole
        /// RestResponse, so a caller can read the headers or the unparsed Content of a successful
        /// reply.
        /// </summary>
        public RestResponse ExecutePostCommandRaw(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse> request = delegate () { return SendPostRequest(endpointRoute, data, timeoutMs); };

            return ExecuteRequestRaw(request);
        }

        /// <summary>
        /// The body is dropped; returning normally means only that the host answered with one of
        /// the four accepted status codes.
        /// </summary>
        public void ExecutePostCommand(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse> request = delegate () { return SendPostRequest(endpointRoute, data, timeoutMs); };

            ExecuteRequest(request);
        }

        /// <summary>
        /// This DELETE carries a body: data is handed to the HTTP layer just as it is for POST.
        /// </summary>
        public void ExecuteDeleteCommand(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse> request = delegate () { return SendDeleteRequest(endpointRoute, data, timeoutMs); };

            ExecuteRequest(request);
        }

        public Task ExecuteDeleteCommandAsync(string endpointRoute, object data, int? timeoutMs)
        {
            Func<Task<RestResponse>> request = delegate () { return SendDeleteRequestAsync(endpointRoute, data, timeoutMs); };

            return ExecuteRequestAsync(request);
        }

        /// <summary>
        /// The typed DELETE follows the same send, retry and check steps and returns response.Data.
        /// </summary>
        public T ExecuteDeleteCommand<T>(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse<T>> request = delegate () { return SendDeleteRequest<T>(endpointRoute, data, timeoutMs); };

            return ExecuteRequest(request);
        }

        public RestResponse ExecuteDeleteCommandRaw(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse> request = delegate () { return SendDeleteRequest(endpointRoute, data, timeoutMs); };

            return ExecuteRequestRaw(request);
        }

        /// <summary>
        /// PUT returns response.Data only after the status check passes; a failing status throws
        /// before any data is read.
        /// </summary>
        public T ExecutePutCommand<T>(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse<T>> request = delegate () { return SendPutRequest<T>(endpointRoute, data, timeoutMs); };

            return ExecuteRequest(request);
        }

        public RestResponse ExecutePutCommandRaw(string endpointRoute, object data, int? timeoutMs)
        {
            Func<RestResponse> request = delegate () { return SendPutRequest(endpointRoute, data, timeoutMs); };

            return ExecuteRequestRaw(request);
        }

        /// <summary>
        /// GET has no body, so only the route and the timeout reach SendGetRequest&lt;T&gt;; a null
        /// timeoutMs is passed on unchanged to the HTTP layer.
        /// </summary>
        public T ExecuteGetCommand<T>(string endpointRoute, int? timeoutMs)
        {
            Func<RestResponse<T>> request = delegate () { return SendGetRequest<T>(endpointRoute, timeoutMs); };

            return ExecuteRequest(request);
        }

        public Task<T> ExecuteGetCommandAsync<T>(string endpointRoute, int? timeoutMs)
        {
            Func<Task<RestResponse<T>>> request = delegate () { return SendGetRequestAsync<T>(endpointRoute, timeoutMs); };

            return ExecuteRequestAsync(request);
        }

        public RestResponse ExecuteGetCommandRaw(string endpointRoute, int? timeoutMs)
        {
            Func<RestResponse> request = delegate () { return SendGetRequest(endpointRoute, timeoutMs); };

            return ExecuteRequestRaw(request);
        }

        #region private methods
        private RestResponse<T> SendPostRequest<T>(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            // The token is read on every call, not once per instance, so when the 401 handler
            // calls this method again after RefreshToken, the repeated request carries the new
            // token.
            string authToken = GetAuthToken();

            _logger.Debug($"Send POST request: '{requestAddress}'");
            // With the lambda overload, NLog builds the message, and so serializes data, only when
            // Debug output is enabled.
            _logger.Debug(() => { return $"POST data: {data.ToJsonNew()}"; });

            // Only the HTTP call is timed; building the URL and logging are outside the measured
            // span.
            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse<T> response = Singleton<HttpRequest>.Instance.Post<T>(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            // For POST, PUT and DELETE the full response body goes to the debug log; the GET
            // senders log only its length.
            _logger.Debug($"POST response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            // The elapsed time is rounded to two decimals, so 1.23456 seconds is written as 1.23
            // sec.
            _logger.Debug($"POST Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// Same steps as the synchronous typed POST. The stopwatch spans the awaited call, so the
        /// logged time covers the whole asynchronous round trip.
        /// </summary>
        private async Task<RestResponse<T>> SendPostRequestAsync<T>(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            string authToken = GetAuthToken();

            _logger.Debug($"Send POST request: '{requestAddress}'");
            _logger.Debug(() => { return $"POST data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse<T> response = await Singleton<HttpRequest>.Instance.PostAsync<T>(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"POST response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"POST Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// This untyped async POST backs the ExecutePostCommandAsync overload that returns no
        /// result; the body is logged but never deserialized.
        /// </summary>
        private async Task<RestResponse> SendPostRequestAsync(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            string authToken = GetAuthToken();

            _logger.Debug($"Send POST request: '{requestAddress}'");
            _logger.Debug(() => { return $"POST data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = await Singleton<HttpRequest>.Instance.PostAsync(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"POST response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"POST Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// Backs both ExecutePostCommandRaw and the void ExecutePostCommand; the caller decides
        /// whether the response is returned or dropped after the status check.
        /// </summary>
        private RestResponse SendPostRequest(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            string authToken = GetAuthToken();

            _logger.Debug($"Send POST request: '{requestAddress}'");
            _logger.Debug(() => { return $"POST data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = Singleton<HttpRequest>.Instance.Post(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"POST response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"POST Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;

        }

        /// <summary>
        /// Builds the address and reads the token exactly as the POST senders do; only the HTTP
        /// verb and the log labels differ.
        /// </summary>
        private RestResponse SendDeleteRequest(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + this._remoteHostAddress + endpointRoute;
            string authToken = this.GetAuthToken();

            _logger.Debug($"Send DELETE request: '{requestAddress}'");
            _logger.Debug(() => { return $"DELETE data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = Singleton<HttpRequest>.Instance.Delete(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"DELETE response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"DELETE Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// This async DELETE is started anew each time the delegate in ExecuteDeleteCommandAsync is
        /// invoked, including on the single 401 retry.
        /// </summary>
        private async Task<RestResponse> SendDeleteRequestAsync(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + this._remoteHostAddress + endpointRoute;
            string authToken = this.GetAuthToken();

            _logger.Debug($"Send DELETE request: '{requestAddress}'");
            _logger.Debug(() => { return $"DELETE data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = await Singleton<HttpRequest>.Instance.DeleteAsync(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"DELETE response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"DELETE Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// The typed DELETE sender; the HTTP layer's Delete&lt;T&gt; fills response.Data, which
        /// ExecuteRequest&lt;T&gt; returns once the status is accepted.
        /// </summary>
        private RestResponse<T> SendDeleteRequest<T>(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + this._remoteHostAddress + endpointRoute;
            string authToken = this.GetAuthToken();

            _logger.Debug($"Send DELETE request: '{requestAddress}'");
            _logger.Debug(() => { return $"DELETE data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse<T> response = Singleton<HttpRequest>.Instance.Delete<T>(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"DELETE response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"DELETE Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        private RestResponse SendPatchRequest(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + this._remoteHostAddress + endpointRoute;
            string authToken = this.GetAuthToken();

            _logger.Debug($"Send PATCH request: '{requestAddress}'");
            _logger.Debug(() => { return $"PATCH data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = Singleton<HttpRequest>.Instance.Patch(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"PATCH response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"PATCH Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// The typed PUT sender, reached only through ExecutePutCommand&lt;T&gt;; it logs the
        /// request data and the full response body like the POST senders.
        /// </summary>
        private RestResponse<T> SendPutRequest<T>(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + this._remoteHostAddress + endpointRoute;
            string authToken = this.GetAuthToken();

            _logger.Debug($"Send PUT request: '{requestAddress}'");
            _logger.Debug(() => { return $"PUT data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse<T> response = Singleton<HttpRequest>.Instance.Put<T>(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"PUT response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"PUT Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }


        /// <summary>
        /// This PUT without a type parameter backs ExecutePutCommandRaw, which returns the response
        /// it produces.
        /// </summary>
        private RestResponse SendPutRequest(string endpointRoute, object data, int? timeoutMs)
        {
            string requestAddress = "https://" + this._remoteHostAddress + endpointRoute;
            string authToken = this.GetAuthToken();

            _logger.Debug($"Send PUT request: '{requestAddress}'");
            _logger.Debug(() => { return $"PUT data: {data.ToJsonNew()}"; });

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = Singleton<HttpRequest>.Instance.Put(requestAddress, data, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"PUT response: {response.Content}. [Satus: {response.StatusCode}, " + $"Error: '{response.ErrorMessage}', StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"PUT Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// GET logs Content?.Length instead of the body. Because of the null-conditional, a reply
        /// with no content logs an empty length instead of throwing.
        /// </summary>
        private RestResponse<T> SendGetRequest<T>(string endpointRoute, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            string authToken = GetAuthToken();

            _logger.Debug($"Send GET request: '{requestAddress}'");

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse<T> response = Singleton<HttpRequest>.Instance.Get<T>(requestAddress, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"GET response: Length: {response.Content?.Length}. " + $"[Satus: {response.StatusCode}, Error: '{response.ErrorMessage}', " + $"StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"GET Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        /// <summary>
        /// The async typed GET takes the same steps. It reads the token before awaiting, so a
        /// retried request picks up a token refreshed in between.
        /// </summary>
        private async Task<RestResponse<T>> SendGetRequestAsync<T>(string endpointRoute, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            string authToken = GetAuthToken();

            _logger.Debug($"Send GET request: '{requestAddress}'");

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse<T> response = await Singleton<HttpRequest>.Instance.GetAsync<T>(requestAddress, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"GET response: Length: {response.Content?.Length}. " + $"[Satus: {response.StatusCode}, Error: '{response.ErrorMessage}', " + $"StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"GET Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;
        }

        private RestResponse SendGetRequest(string endpointRoute, int? timeoutMs)
        {
            string requestAddress = "https://" + _remoteHostAddress + endpointRoute;
            string authToken = GetAuthToken();

            _logger.Debug($"Send GET request: '{requestAddress}'");

            Stopwatch stopWatch = Stopwatch.StartNew();
            RestResponse response = Singleton<HttpRequest>.Instance.Get(requestAddress, authToken, timeoutMs);
            stopWatch.Stop();
            _logger.Debug($"GET response: Length: {response.Content?.Length}. " + $"[Satus: {response.StatusCode}, Error: '{response.ErrorMessage}', " + $"StatusDescription: {response.StatusDescription}, Encoding: {response.ContentEncoding}]");
            _logger.Debug($"GET Request time spend: {Math.Round(stopWatch.Elapsed.TotalSeconds, 2)} sec");

            return response;

        }

        /// <summary>
        /// Nothing is cached here; how fresh the token is depends entirely on the generator and its
        /// RefreshToken.
        /// </summary>
        private string GetAuthToken()
        {
            return _authTokenGenerator.Token;
        }
        #endregion

        #region Request/Response handling
        /// <summary>
        /// The steps run in a fixed order: send, resend once on 401, then validate. If validation
        /// came first, an expired token would reach ThrowResultException and throw
        /// WrongCredentialsException with no retry.
        /// </summary>
        private T ExecuteRequest<T>(Func<RestResponse<T>> request)
        {
            _logger.Trace(() => { return $"Send request."; });

            RestResponse<T> response = request();

            response = UnauthorizedResponseHandler(response, request);

            HandleResponseErrors(response);

            // Data is read only after HandleResponseErrors has accepted the status, so an error
            // reply never reaches the caller as a value.
            return response.Data;
        }

        private async Task<T> ExecuteRequestAsync<T>(Func<Task<RestResponse<T>>> request)
        {
            _logger.Trace(() => $"Send request.");

            RestResponse<T> response = await request();

            // The first task has already completed by now. The handler receives the Func, not that
            // task, so it can start a second request.
            response = await UnauthorizedResponseHandlerAsync(response, request);

            HandleResponseErrors(response);

            return response.Data;
        }

        private async Task ExecuteRequestAsync(Func<Task<RestResponse>> request)
        {
            _logger.Trace(() => $"Send request.");

            RestResponse response = await request();

            response = await UnauthorizedResponseHandlerAsync(response, request);

            HandleResponseErrors(response);
        }

        /// <summary>
        /// The void path uses the response only for the 401 check and the status check, and returns
        /// nothing.
        /// </summary>
        private void ExecuteRequest(Func<RestResponse> request)
        {
            _logger.Trace(() => $"Send request.");

            RestResponse response = request();

            response = UnauthorizedResponseHandler(response, request);

            HandleResponseErrors(response);
        }

        /// <summary>
        /// Like the void path, except that the checked response, possibly the one from the retry,
        /// is handed back to the caller.
        /// </summary>
        private RestResponse ExecuteRequestRaw(Func<RestResponse> request)
        {
            _logger.Trace(() => $"Send request.");

            RestResponse response = request();

            response = UnauthorizedResponseHandler(response, request);

            HandleResponseErrors(response);

            return response;
        }

        /// <summary>
        /// Retries at most once. The repeated response is returned without being checked here, so a
        /// second 401 goes on to HandleResponseErrors and, through RetrieveInnerException, ends as
        /// WrongCredentialsException.
        /// </summary>
        private RestResponse<T> UnauthorizedResponseHandler<T>(RestResponse<T> response, Func<RestResponse<T>> sourceRequest)
        {
            _logger.Trace("Checking response to an unauthorized result.");

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            _logger.Info($"Start processing an unauthorized result. [Response uri: {response.ResponseUri}]");

            // This must run before sourceRequest, because the Send method inside the delegate
            // reads the token again when it runs.
            _authTokenGenerator.RefreshToken();
            
            _logger.Info("Repeat request with new token.");
            return sourceRequest();
        }

        /// <summary>
        /// The async typed twin of the handler above: one refresh, one awaited repeat, and no
        /// further check of the second reply.
        /// </summary>
        private async Task<RestResponse<T>> UnauthorizedResponseHandlerAsync<T>(RestResponse<T> response, Func<Task<RestResponse<T>>> sourceRequest)
        {
            _logger.Trace("Checking response to an unauthorized result.");

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            _logger.Info($"Start processing an unauthorized result. [Response uri: {response.ResponseUri}]");

            _authTokenGenerator.RefreshToken();
            
            _logger.Info("Repeat request with new token.");
            return await sourceRequest();
        }

        private async Task<RestResponse> UnauthorizedResponseHandlerAsync(RestResponse response, Func<Task<RestResponse>> sourceRequest)
        {
            _logger.Trace("Checking response to an unauthorized result.");

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            _logger.Info($"Start processing an unauthorized result. [Response uri: {response.ResponseUri}]");

            _authTokenGenerator.RefreshToken();

            _logger.Info("Repeat request with new token.");
            return await sourceRequest();
        }

        /// <summary>
        /// The untyped synchronous handler, shared by the void, Raw, DELETE and PUT paths; a 401
        /// from the repeated call is passed on unchanged.
        /// </summary>
        private RestResponse UnauthorizedResponseHandler(RestResponse response, Func<RestResponse> sourceRequest)
        {
            _logger.Trace("Checking response to an unauthorized result.");

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            _logger.Info($"Start processing an unauthorized result. [Response uri: {response.ResponseUri}]");

            _authTokenGenerator.RefreshToken();

            _logger.Info("Repeat request with new token.");
            return sourceRequest();
        }

        /// <summary>
        /// Only 200, 201, 202 and 204 count as success. Any other code, such as 206 or a 3xx that
        /// reaches this point, throws, as does a reply with no usable status.
        /// </summary>
        private void HandleResponseErrors(RestResponse response)
        {
            _logger.Trace($"Checking response to error result. Status code: {response.StatusCode}");

            if (response.StatusCode == HttpStatusCode.OK || 
                response.StatusCode == HttpStatusCode.Created ||
                response.StatusCode == HttpStatusCode.Accepted ||
                response.StatusCode == HttpStatusCode.NoContent)
            {
                return;
            }

            ThrowResultException(response);
        }

        /// <summary>
        /// The checks run in order, so an AuthenticationException becomes WrongCredentialsException
        /// before the timeout check is reached. This includes the InvalidCredentialException built
        /// for a 403, since it derives from AuthenticationException.
        /// </summary>
        private void ThrowResultException(RestResponse response)
        {
            _logger.Info($"Throw respose exception: {response.ErrorMessage}. [Content: '{response.Content}']");

            // Never null, because every branch of RetrieveInnerException returns an exception;
            // this is why responseException.Message is read directly below.
            Exception responseException = RetrieveInnerException(response);

            if (responseException is AuthenticationException)
            {
                throw new WrongCredentialsException(responseException);
            }
            else if ((responseException as WebException)?.Status == WebExceptionStatus.Timeout ||
                response.StatusCode == HttpStatusCode.RequestTimeout)
            {
                // Reached either when the innermost exception is a WebException with Timeout
                // status or when the host answered 408. For a 408, RetrieveInnerException has
                // already built a TimeoutException, and only its message is carried over.
                throw new TimeoutException(responseException.Message);
            }
            else if (responseException is SocketException socketException)
            {
                // A SocketException can only come from the unwrapping branch of
                // RetrieveInnerException, which returns the deepest inner exception of a failed
                // call as is; the host address is added for context.
                throw new PartnerConnectionException(Ip, socketException.Message, socketException);
            }
            else
            {
                // Covers everything else, for example a ClientResponseException built for a 404 or
                // a 500, which travels as the inner exception so the caller can still read its
                // status and body.
                throw new FailedPartnerCommandException(responseException?.Message, responseException);
            }
        }

        /// <summary>
        /// A completed exchange is classified by status: 401 gives AuthenticationException, 403
        /// InvalidCredentialException, 408 TimeoutException, and anything else
        /// ClientResponseException. A TimedOut status gives TimeoutException. An Error status with
        /// 400 or 401 is classified the same way; in every other case the transport exception chain
        /// is walked.
        /// </summary>
        private Exception RetrieveInnerException(RestResponse response)
        {
            Exception exception = response.ErrorException;

            // In RestSharp, Completed means an HTTP response actually arrived, so the status code
            // is meaningful even though the transport raised nothing.
            if (response.ResponseStatus == ResponseStatus.Completed)
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        return new AuthenticationException("Request execution error. The user has not been authenticated.", exception);
                    case HttpStatusCode.Forbidden:
                        return new InvalidCredentialException("Request execution error. The user does not have enough permissions.", exception);
                    case HttpStatusCode.RequestTimeout:
                        return new TimeoutException(exception?.Message, exception);
                    default:
                        // A null Content is replaced by an empty string, so
                        // ClientResponseException always gets a body string. For example, a 404
                        // with no body yields Content "" and the message "Request execution error.
                        // Status code: NotFound".
                        return new ClientResponseException(response.StatusCode, response.Content ?? string.Empty,
                            $"Request execution error. Status code: {response.StatusCode}", exception);
                }
            }

            if (response.ResponseStatus == ResponseStatus.TimedOut)
            {
                return new TimeoutException("Request timeout error.", exception);
            }

            // An Error status with any other code leaves this switch without returning and
            // continues to the unwrapping below.
            if (response.ResponseStatus == ResponseStatus.Error)
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        return new ClientResponseException(response.StatusCode, response.Content ?? string.Empty,
                            $"Request execution error. Status code: {response.StatusCode}", exception);
                    case HttpStatusCode.Unauthorized:
                        return new AuthenticationException("Request execution error. The user has not been authenticated.", exception);

                }
            }

            if (exception != null)
            {
                _logger.Debug($"Response exception message: {exception.Message}");
                // Walks down to the deepest InnerException, so an outer exception that wraps a
                // SocketException is reported as that SocketException, which ThrowResultException
                // recognizes. The message of each level is logged on the way.
                while (exception?.InnerException != null)
                {
                    exception = exception.InnerException;
                    _logger.Debug($"Inner exception message: {exception.Message}");
                }
                return exception;
            }
            else 
            {
                // Used when the response failed but carried no exception, for instance an Error
                // status with no ErrorException; ThrowResultException turns it into
                // FailedPartnerCommandException.
                exception = new Exception($"Response got no successfull status");
                _logger.Debug($"{exception.Message}");
                return exception;
            }
        }
        #endregion
    }
}
