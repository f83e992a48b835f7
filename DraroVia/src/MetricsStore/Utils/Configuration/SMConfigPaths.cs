/*
 * Absolute configuration paths; each file path is written out in full rather than built from Root.
 */
namespace MetricsStore.Utils.Configuration
{
    public static class SMConfigPaths
    {
        public const string Root = "/etc/miverel/";
        public const string MachineUuid = "/etc/miverel/machine.uuid";
        public const string Management = "/etc/miverel/certificate.conf";
    };
}
