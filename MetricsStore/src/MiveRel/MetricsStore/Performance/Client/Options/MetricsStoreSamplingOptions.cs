using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.Performance.Client.Options
{
    /// <summary>
    /// With no configuration, the defaults are the "instant" table, the four default sampling
    /// tables and the default instant groups. Tables holds the shared static array rather than a
    /// copy.
    /// </summary>
    public class MetricsStoreSamplingOptions
    {
        /// <summary>
        /// Gets or sets the name of table for instant metrics. Default: instant.
        /// </summary>
        /// <value>
        /// The name of the instant table.
        /// </value>
        public string InstantTableName { get; set; } = "instant";

        /// <summary>
        /// Gets or sets the sampling tables with TTL and flush intervals. 
        /// </summary>
        /// <value>
        /// The tables.
        /// </value>
        public TableOptions[] Tables { get; set; } = TableOptions.DefaultMetricsTables;

        /// <summary>
        /// Gets or sets the resource group names which will be saved to instant table.
        /// </summary>
        /// <value>
        /// The instant resource groups.
        /// </value>
        public string[] InstantResourceGroups { get; set; } = ResourceGroups.GetDefaultInstantGroups();
    }
}
