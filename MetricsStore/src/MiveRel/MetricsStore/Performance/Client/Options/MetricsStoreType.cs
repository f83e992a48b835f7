/*
 * Lists the metrics store backends that options can select.
 */
namespace MiveRel.MetricsStore.Performance.Client.Options
{
    public enum MetricsStoreType
    {
        /// <summary>
        /// Zero, so an unset value of this type reads as Default.
        /// </summary>
        Default = 0,
        InfluxDB = 1,
        RemoteStore = 2,
        Stub = 3
    }
}
