/*
 * Web host listening settings: HTTP and HTTPS are both on by default and the connection limit is
 * 100. The Is...Set flags report a port from 1 to 65535 or a non-empty address, so an unset port
 * of 0 reads as not set.
 */
namespace MetricsStore.Utils.Rest;

public class WebHostOptions
{
    public bool UseHttpOrHttps => UseHttp || UseHttps;

    public bool UseHttp { get; set; } = true;

    public bool UseHttps { get; set; } = true;

    public int HttpPort { get; set; }

    public int HttpsPort { get; set; }

    public string IpAddress { get; set; }

    public long MaxConcurrentConnections { get; set; } = 100;

    public bool IsHttpPortSet => NetHelper.IsPortValidAndNotZero(HttpPort);

    public bool IsHttpsPortSet => NetHelper.IsPortValidAndNotZero(HttpsPort);

    public bool IsIpAddressSet => !string.IsNullOrEmpty(IpAddress);
}
