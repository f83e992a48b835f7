using System;
using DraroVia.Utils.Configuration;

namespace MiveRel.MetricsStore.Performance.Client.Options
{
    /// <summary>
    /// TimeSpan values are assigned to TimeInterval properties, which relies on an implicit
    /// conversion. The defaults trade granularity for retention. For example, "live" flushes every
    /// 20 s and keeps 2 h, while "year" flushes every 8 h and keeps 367 days.
    /// </summary>
    public sealed class TableOptions
    {
        /// <summary>
        /// Gets or sets the name of table in DB.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the metrics flush interval.
        /// </summary>
        /// <value>
        /// The interval.
        /// </value>
        public TimeInterval FlushInterval { get; set; }

        /// <summary>
        /// Gets or sets TTL.
        /// </summary>
        /// <value>
        /// The TTL.
        /// </value>
        public TimeInterval Ttl { get; set; }

        /// <summary>
        /// The default metrics tables
        /// </summary>
        public static TableOptions[] DefaultMetricsTables =
        {
            new() { Name = "live", FlushInterval = TimeSpan.FromSeconds(20), Ttl = TimeSpan.FromHours(2) },
            new() { Name = "day", FlushInterval = TimeSpan.FromMinutes(5), Ttl = TimeSpan.FromHours(25) },
            new() { Name = "month", FlushInterval = TimeSpan.FromMinutes(30), Ttl = TimeSpan.FromDays(32) },
            new() { Name = "year", FlushInterval = TimeSpan.FromHours(8), Ttl = TimeSpan.FromDays(367) }
        };
    }
}
