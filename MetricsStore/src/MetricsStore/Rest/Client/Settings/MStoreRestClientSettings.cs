using System;

namespace MetricsStore.Rest.Client.Settings;

/// <summary>
/// Settings of the <see cref="MStoreRestClient"/>.
/// </summary>
public class MStoreRestClientSettings
{
    /// <summary>Gets or sets the URL prefix of the API version, e.g. api/v1/.</summary>
    public string ApiVersion { get; set; }

    /// <summary>Gets or sets the timeout of one request.</summary>
    public TimeSpan Timeout { get; set; }

    public TimeSpan ReadWriteTimeout { get; set; }

    /// <summary>Gets or sets the delay before a failed request is sent again.</summary>
    public TimeSpan DelayBetweenRetries { get; set; }

    /// <summary>Gets or sets how many times a failed request is sent again.</summary>
    public int MaxRetries { get; set; }

    /// <summary>Gets or sets the function that issues the login (bearer) token for the requests; null sends none.</summary>
    public Func<string> LoginTokenFactory { get; set; }
}
