using System.Net;
using AccountProvider;

namespace LanroLia.Platform.Plugin.RENVITECManagement
{
    /// <summary>
    /// Data of the host the console runs on.
    /// </summary>
    public class HostDataProvider : IHostDataProvider
    {
        public string GetHostName()
        {
            // Name of the local machine, not a DNS lookup result.
            return Dns.GetHostName();
        }
    }
}
