namespace MetricsStore.Rest.Client;

/// <summary>
/// REST client which can be used to perform requests to Metrics Store.
/// </summary>
public interface IMStoreRestClient
{
    /// <summary>
    /// Deserializes the response into T for the caller.
    /// </summary>
    T ExecuteRequest<T>(MSRestRequest request);
    /// <summary>
    /// Overload for requests whose response the caller does not read.
    /// </summary>
    void ExecuteRequest(MSRestRequest request);
}
