/*
 * Sends MSRestRequest objects through RestSharp and either returns nothing or deserializes the
 * response content into the caller's type. Each call builds a new RestClient with the configured
 * timeout, tags the request with a request id, and sets a bearer token when a token factory is
 * configured. A 401 leads to one resend with a newly issued token, and that resend does not use up
 * a retry. Other failures are retried up to MaxRetries times with a fixed delay, then turned into
 * a timeout, cancellation or HTTP exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using DraroVia.Common.Log;
using MetricsStore.Rest.Client.Settings;
using MetricsStore.Rest.Client.Utils;
using MiveRel.MetricsStore.InterfaceProvider.Middlewares;

namespace MetricsStore.Rest.Client;

/// <summary>
/// Sends requests to a Metrics Store: bearer login token, retries and typed errors.
/// </summary>
public sealed class MStoreRestClient : IMStoreRestClient
{
    private readonly MStoreRestClientSettings _settings;
    private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

    public MStoreRestClient(MStoreRestClientSettings settings)
    {
        _settings = settings;
    }

    public T ExecuteRequest<T>(MSRestRequest request)
    {
        return JsonConvert.DeserializeObject<T>(Execute(request).Content ?? string.Empty);
    }

    public void ExecuteRequest(MSRestRequest request)
    {
        Execute(request);
    }

    private RestResponse Execute(MSRestRequest request)
    {
        string requestId = request.AddOrUpdateRequestIdHeader();
        // A negative MaxRetries counts as 0, giving a single send; MaxRetries 2 allows up to three
        // sends, since the post-decrement check throws only once the count is already 0.
        int attemptsLeft = Math.Max(_settings.MaxRetries, 0);
        bool tokenReissued = false;

        var options = new RestClientOptions();
        // A zero or negative Timeout leaves the RestSharp default in place.
        if (_settings.Timeout > TimeSpan.Zero)
            options.Timeout = _settings.Timeout;

        using var client = new RestClient(options);
        SetToken(request);

        while (true)
        {
            _logger.Debug(Messages.Debug.ExecuteRequestStart, request.Method, request.Resource, requestId);
            RestResponse response = client.Execute(request);

            // The token is reissued at most once per call, and this extra send skips the retry
            // counter.
            if (response.StatusCode == HttpStatusCode.Unauthorized && _settings.LoginTokenFactory != null && !tokenReissued)
            {
                _logger.Info(Messages.Info.AttemptingLoginWithNewToken, request.Resource, requestId);
                tokenReissued = true;
                SetToken(request);
                continue;
            }

            if (response.IsSuccessful)
            {
                _logger.Debug(Messages.Debug.ExecuteRequestFinish, request.Method, request.Resource, requestId);
                return response;
            }

            // A 401 even after the reissue is logged, then takes the normal retry path, still
            // sending the reissued token.
            if (response.StatusCode == HttpStatusCode.Unauthorized && tokenReissued)
                _logger.Error(Messages.Error.LoginFailedWithNewToken, request.Resource, requestId);

            if (attemptsLeft-- <= 0)
            {
                _logger.Debug(Messages.Debug.ExecuteRequestFailed, request.Method, request.Resource, requestId, response.ErrorMessage ?? response.StatusCode.ToString());
                throw CreateException(response);
            }

            _logger.Debug(Messages.Debug.ExecuteRequestFailedRetry, _settings.DelayBetweenRetries, request.Method, request.Resource, requestId, attemptsLeft);
            Thread.Sleep(_settings.DelayBetweenRetries);
        }
    }

    private void SetToken(MSRestRequest request)
    {
        if (_settings.LoginTokenFactory != null)
            request.AddOrUpdateHeader("Authorization", "Bearer " + _settings.LoginTokenFactory());
    }

    private static Exception CreateException(RestResponse response)
    {
        // Status 0 under Error means no HTTP answer arrived; other cases, such as non-success HTTP
        // answers, put the status code and body into the message and the exception.
        return response.ResponseStatus switch
        {
            ResponseStatus.TimedOut => new TimeoutException(Messages.Error.TimeOutError, response.ErrorException),
            ResponseStatus.Aborted => new OperationCanceledException(Messages.Error.RequestAborted, response.ErrorException),
            ResponseStatus.Error when response.StatusCode == 0 => new HttpRequestException(Messages.Error.TransportError, response.ErrorException),
            _ => new HttpRequestException($"{Messages.Error.RemoteServerHttpError} [status: '{(int)response.StatusCode}', content: '{response.Content}']", response.ErrorException, response.StatusCode)
        };
    }
}
