/*
 * Service settings with defaults for the machine UUID file path, HTTPS use and API path prefix.
 */
using Microsoft.Extensions.Options;

namespace MiveRel.MetricsStore.InterfaceProvider.Settings
{
    public sealed class ServiceSettings
    {
        public string MachineUuidPath { get; set; } = "/etc/miverel/machine.uuid";
        public bool UseHttps { get; set; } = true;
        public string ApiVersion { get; set; } = "api/v1/";
    }
}
