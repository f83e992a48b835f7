namespace MetricsStore.Rest.Client.Settings;

/// <summary>
/// Default network ports of the Metrics Store REST API used by its clients.
/// </summary>
public static class MSNetSettings
{
    /// <summary>
    /// Clients use the separate port below for HTTPS.
    /// </summary>
    public const int MetricsStoreHttpPort = 31415;

    public const int MetricsStoreHttpsPort = 41415;
}
