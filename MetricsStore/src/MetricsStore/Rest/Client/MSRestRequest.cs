using Newtonsoft.Json;
using RestSharp;

namespace MetricsStore.Rest.Client;

/// <summary>
/// A request to the Metrics Store REST API; the payload is sent as JSON.
/// </summary>
public class MSRestRequest : RestRequest
{
    /// <summary>
    /// A null json sends no body. Otherwise the object is serialized with JsonConvert without
    /// explicit settings, not with those of JsonHelper.
    /// </summary>
    public MSRestRequest(string url, Method method, object json = null)
        : base(url, method)
    {
        if (json != null)
        {
            this.AddStringBody(JsonConvert.SerializeObject(json), DataFormat.Json);
        }
    }
}
