/*
 * Defines typed InfluxDB measurement models and the mapping between them and resource-group names.
 * Each metric class pairs a Measurement attribute with a tags class and a fields class, and their
 * Column attributes map properties to InfluxDB tag and field names. DtoMetricBase supplies the
 * timestamp column shared by every model. ResourceGroups holds the group names, and each one
 * equals the Measurement name of the class it maps to. It also holds a set of groups meant for the
 * instant table and a type-to-group dictionary used for lookups in both directions.
 * DtoIPTablesMetric adds computed flags that classify rows by chain and rule id.
 */
using System.Collections.Generic;
using System.Linq;
using InfluxDB.Client.Core;
using DraroVia.DTO;

namespace MiveRel.MetricsStore.Performance.Client.DTO
{
    #region Metrics

    /// <summary>
    /// This is the only metric here whose tags class adds a bool tag. Because Throttling is a tag
    /// rather than a field, InfluxDB makes it part of the series key.
    /// </summary>
    [Measurement("smartclient_cache_status")]
    public class DtoCacheStatusMetric : DtoMetricBase<DtoCacheStatusTags, DtoCacheStatusFields>
    {
    }

    public class DtoCacheStatusTags : DtoMetricTags
    {
        [Column("Details_Throttling", IsTag = true)]
        public bool Throttling { get; set; }
    }

    public class DtoCacheStatusFields : DtoMetricFields
    {
        [Column("State")]
        public string State { get; set; }
        /// <summary>
        /// The property is named Error, but it reads and writes the Details_Description column.
        /// </summary>
        [Column("Details_Description")]
        public string Error { get; set; }
        [Column("Details_SpaceUsage")]
        public long SpaceUsage { get; set; }
    }

    /// <summary>
    /// CPU and memory use the base DtoMetricTags directly, so they carry only the machine_uuid and
    /// host tags plus the _measurement column.
    /// </summary>
    [Measurement("cpu")]
    public sealed class DtoCpuMetric : DtoMetricBase<DtoMetricTags, DtoCpuFields>
    {
    }

    public sealed class DtoCpuFields : DtoMetricFields
    {
        [Column("usage_idle")]
        public double UsageIdle { get; set; }
    }

    [Measurement("diskio")]
    public sealed class DtoDiskIOMetric : DtoMetricBase<DtoDiskIOTags, DtoDiskIOFields>
    {
    }

    public sealed class DtoDiskIOTags : DtoMetricTags
    {
        [Column("name", IsTag = true)]
        public string Name { get; set; }

        [Column("wwn", IsTag = true)]
        public string Wwn { get; set; }

        [Column("serial", IsTag = true)]
        public string Serial { get; set; }
    }

    public sealed class DtoDiskIOFields : DtoMetricFields
    {
        [Column("read_bytes")]
        public double ReadBytes { get; set; }

        [Column("write_bytes")]
        public double WriteBytes { get; set; }

        /// <summary>
        /// ReadIops and WriteIops map to the reads and writes columns, so the property names differ
        /// from the stored names.
        /// </summary>
        [Column("reads")]
        public double ReadIops { get; set; }

        [Column("writes")]
        public double WriteIops { get; set; }
    }

    /// <summary>
    /// Both codes are stored as long fields, and each row is tagged by server, method and
    /// web_service.
    /// </summary>
    [Measurement("http_response")]
    public sealed class DtoHttpResponseMetric : DtoMetricBase<DtoHttpResponseTags, DtoHttpResponseFields>
    {
    }

    public sealed class DtoHttpResponseTags : DtoMetricTags
    {
        [Column("server", IsTag = true)]
        public string Server { get; set; }

        [Column("method", IsTag = true)]
        public string Method { get; set; }

        [Column("web_service", IsTag = true)]
        public string WebService { get; set; }
    }

    public sealed class DtoHttpResponseFields : DtoMetricFields
    {
        [Column("result_code")]
        public long ResultCode { get; set; }

        [Column("http_response_code")]
        public long HttpResponseCode { get; set; }
    }

    [Measurement("iptables")]
    public sealed class DtoIPTablesMetric : DtoMetricBase<DtoIPTablesTags, DtoIPTablesFields>
    {
        /// <summary>
        /// Chain names from two schemes are recognised: INPUT/OUTPUT and of-incoming/of-outcoming.
        /// </summary>
        private const string OldInputChain = "INPUT";
        private const string OldOutputChain = "OUTPUT";
        private const string InputChain = "of-incoming";
        private const string OutputChain = "of-outcoming";
        private const string InterNodeRulePrefix = "INTER_NODE_";

        /// <summary>
        /// If Tags is null, both comparisons are null == string and therefore false, so no
        /// exception is thrown. Example: Chain "INPUT" gives IsInput true and IsOutput false, while
        /// "FORWARD" makes both false.
        /// </summary>
        public bool IsInput => Tags?.Chain == InputChain || Tags?.Chain == OldInputChain;
        public bool IsOutput => Tags?.Chain == OutputChain || Tags?.Chain == OldOutputChain;
        /// <summary>
        /// If Tags or RuleId is null, the ?? yields false. The prefix match is case-sensitive:
        /// "INTER_NODE_ssh" gives true, and "inter_node_ssh" gives false.
        /// </summary>
        public bool IsInterNode => Tags?.RuleId?.StartsWith(InterNodeRulePrefix) ?? false;
    }

    public sealed class DtoIPTablesTags : DtoMetricTags
    {
        [Column("chain", IsTag = true)]
        public string Chain { get; set; }

        [Column("ruleid", IsTag = true)]
        public string RuleId { get; set; }
    }

    public sealed class DtoIPTablesFields : DtoMetricFields
    {
        [Column("bytes")]
        public double Bytes { get; set; }
    }

    [Measurement("mdstatdisk")]
    public sealed class DtoMdDiskMetric : DtoMetricBase<DtoMdDiskTags, DtoMdDiskFields>
    {
    }

    public sealed class DtoMdDiskTags : DtoMetricTags
    {
        /// <summary>
        /// RaidName reads the md tag and Name reads the disk tag. SlotNumber is a string because
        /// InfluxDB tag values are strings.
        /// </summary>
        [Column("md", IsTag = true)]
        public string RaidName { get; set; }

        [Column("disk", IsTag = true)]
        public string Name { get; set; }

        [Column("number", IsTag = true)]
        public string SlotNumber { get; set; }
    }

    public sealed class DtoMdDiskFields : DtoMetricFields
    {
        [Column("faulty")]
        public bool IsFaulty { get; set; }

        [Column("spare")]
        public bool IsSpare { get; set; }

        [Column("replacement")]
        public bool IsReplacement { get; set; }

        [Column("write_mostly")]
        public bool IsWriteMostly { get; set; }
    }

    [Measurement("mdstatraid")]
    public sealed class DtoMdRaidMetric : DtoMetricBase<DtoMdRaidTags, DtoMdRaidFields>
    {
    }

    public sealed class DtoMdRaidTags : DtoMetricTags
    {
        [Column("name", IsTag = true)]
        public string Name { get; set; }

        /// <summary>
        /// Level reads the personality tag.
        /// </summary>
        [Column("personality", IsTag = true)]
        public string Level { get; set; }
    }

    public sealed class DtoMdRaidFields : DtoMetricFields
    {
        [Column("disk_count")]
        public int DiskCount { get; set; }

        [Column("active")]
        public bool IsActive { get; set; }

        [Column("read_only")]
        public bool IsReadOnly { get; set; }

        [Column("degraded")]
        public bool IsDegraded { get; set; }

        [Column("resync")]
        public bool IsResyncing { get; set; }

        /// <summary>
        /// Progress is a double, while the time left is kept as the text stored in
        /// resync_time_left.
        /// </summary>
        [Column("resync_progress")]
        public double ResyncProgress { get; set; }

        [Column("resync_time_left")]
        public string ResyncTimeLeft { get; set; }

        [Column("recovery")]
        public bool IsRecovering { get; set; }
    }

    [Measurement("mem")]
    public sealed class DtoMemoryMetric : DtoMetricBase<DtoMetricTags, DtoMemoryFields>
    {
    }

    public sealed class DtoMemoryFields : DtoMetricFields
    {
        [Column("available")]
        public double Available { get; set; }

        [Column("total")]
        public double Total { get; set; }
    }

    /// <summary>
    /// The non-generic base lets code handle any metric and its timestamp without knowing the tags
    /// and fields types. IsTimestamp marks Timestamp as the point time for the InfluxDB mapping.
    /// </summary>
    public abstract class DtoMetricBase : DtoBase
    {
        [Column(IsTimestamp = true)]
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// The constraints tie every metric to a DtoMetricTags subclass and a DtoMetricFields subclass,
    /// so the shared machine_uuid and host tags are always available on Tags.
    /// </summary>
    public abstract class DtoMetricBase<TTags, TFields> : DtoMetricBase where TTags : DtoMetricTags where TFields : DtoMetricFields
    {
        public TTags Tags { get; set; }
        public TFields Fields { get; set; }
    }

    /// <summary>
    /// This class is shared by all tags classes. It is not abstract because cpu and mem use it
    /// directly.
    /// </summary>
    public class DtoMetricTags : DtoBase
    {
        [Column("machine_uuid", IsTag = true)]
        public string MachineUuid { get; set; }

        [Column("host", IsTag = true)]
        public string Host { get; set; }

        /// <summary>
        /// _measurement is the InfluxDB measurement column. It is mapped without IsTag onto
        /// PluginName.
        /// </summary>
        [Column("_measurement")]
        public string PluginName { get; set; }
    }

    /// <summary>
    /// This empty base exists only so the generic constraint on DtoMetricBase can require a fields
    /// type.
    /// </summary>
    public abstract class DtoMetricFields : DtoBase
    {
    }

    [Measurement("net")]
    public sealed class DtoNetworkMetric : DtoMetricBase<DtoNetworkTags, DtoNetworkFields>
    {
    }

    public sealed class DtoNetworkTags : DtoMetricTags
    {
        [Column("interface", IsTag = true)]
        public string Interface { get; set; }
    }

    public sealed class DtoNetworkFields : DtoMetricFields
    {
        [Column("bytes_recv")]
        public double BytesRecv { get; set; }

        [Column("bytes_sent")]
        public double BytesSent { get; set; }
    }

    [Measurement("procstat")]
    public sealed class DtoProcstatMetric : DtoMetricBase<DtoProcstatTags, DtoProcstatFields>
    {
    }

    public sealed class DtoProcstatTags : DtoMetricTags
    {
        [Column("systemd_unit", IsTag = true)]
        public string SystemdUnit { get; set; }
    }

    public sealed class DtoProcstatFields : DtoMetricFields
    {
        [Column("running")]
        public long Running { get; set; }
    }

    /// <summary>
    /// The metric is keyed by a single name tag and carries one double value field.
    /// </summary>
    [Measurement("s3service")]
    public sealed class DtoS3ServiceMetric : DtoMetricBase<DtoS3ServiceTags, DtoS3ServiceFields>
    {
    }

    public sealed class DtoS3ServiceTags : DtoMetricTags
    {
        [Column("name", IsTag = true)]
        public string Name { get; set; }
    }

    public sealed class DtoS3ServiceFields : DtoMetricFields
    {
        [Column("value")]
        public double Value { get; set; }
    }

    /// <summary>
    /// Unlike the other metric classes, this one is internal, so code outside this assembly cannot
    /// name it, although its tags and fields classes are public.
    /// </summary>
    [Measurement("smartclient_pool")]
    internal class DtoSmartClientPoolMetric : DtoMetricBase<DtoSmartClientPoolTags, DtoSmartClientPoolFields>
    {
    }

    public sealed class DtoSmartClientPoolTags : DtoMetricTags
    {
        [Column("id", IsTag = true)]
        public string Id { get; set; }

        [Column("node_id", IsTag = true)]
        public string NodeId { get; set; }
    }

    public sealed class DtoSmartClientPoolFields : DtoMetricFields
    {
        [Column("free_size")]
        public long FreeSize { get; set; }

        [Column("total_size")]
        public long TotalSize { get; set; }

        [Column("status")]
        public long Status { get; set; }
    }

    /// <summary>
    /// Capacity is a tag, so it is held as a string like the other tags.
    /// </summary>
    [Measurement("smart")]
    public sealed class DtoSmartMetric : DtoMetricBase<DtoSmartTags, DtoSmartFields>
    {
    }

    public sealed class DtoSmartTags : DtoMetricTags
    {
        [Column("device", IsTag = true)]
        public string Device { get; set; }

        [Column("serial_no", IsTag = true)]
        public string SerialNo { get; set; }

        [Column("wwn", IsTag = true)]
        public string Wwn { get; set; }

        [Column("model", IsTag = true)]
        public string Model { get; set; }

        [Column("capacity", IsTag = true)]
        public string Capacity { get; set; }
    }

    public sealed class DtoSmartFields : DtoMetricFields
    {
        [Column("exit_status")]
        public long ExitStatus { get; set; }

        /// <summary>
        /// Unlike the other bool fields, HealthOk is nullable, so a row can hold no value here
        /// rather than false.
        /// </summary>
        [Column("health_ok")]
        public bool? HealthOk { get; set; }
    }

    /// <summary>
    /// There are no tags beyond the shared ones, and the int value column is read into
    /// IsSuccessful.
    /// </summary>
    [Measurement("updater_response")]
    public class DtoUpdaterResponseMetric : DtoMetricBase<DtoUpdaterResponseTags, DtoUpdaterResponseFields>
    {
    }

    public sealed class DtoUpdaterResponseTags : DtoMetricTags
    {
    }

    public sealed class DtoUpdaterResponseFields : DtoMetricFields
    {
        [Column("value")]
        public int IsSuccessful { get; set; }
    }

    #endregion

    #region Metrics Types

    /// <summary>
    /// Of the fourteen groups, cpu, diskio, mem, net, iptables and s3service are left out of the
    /// instant list.
    /// </summary>
    public static class ResourceGroups
    {
        public const string Cpu = "cpu";
        public const string DiskIO = "diskio";
        public const string Memory = "mem";
        public const string Network = "net";
        public const string IPTables = "iptables";
        public const string Procstat = "procstat";
        public const string S3Service = "s3service";
        public const string Smart = "smart";
        public const string MdstatRaid = "mdstatraid";
        public const string MdstatDisk = "mdstatdisk";
        public const string SmartClientPool = "smartclient_pool";
        public const string SmartClientCacheStatus = "smartclient_cache_status";
        public const string HttpResponse = "http_response";
        public const string UpdaterResponse = "updater_response";

        // Groups to be saved in 'instant' table only
        public static string[] GetDefaultInstantGroups() => new[]
        {
            Procstat,
            Smart,
            MdstatRaid,
            MdstatDisk,
            SmartClientPool,
            SmartClientCacheStatus,
            HttpResponse,
            UpdaterResponse,
        };

        /// <summary>
        /// The set is built once when the class is initialised. GetDefaultInstantGroups returns a
        /// new array on each call, so a caller that edits the returned array does not change this
        /// set.
        /// </summary>
        private static readonly HashSet<string> s_instantGroups = GetDefaultInstantGroups().ToHashSet();

        /// <summary>
        /// This is an exact, case-sensitive check against the eight instant groups, and null
        /// returns false. Example: "procstat" gives true, while "cpu" and "Procstat" give false.
        /// </summary>
        public static bool IsInstantGroup(string resGroup)
        {
            return s_instantGroups.Contains(resGroup);
        }

        /// <summary>
        /// There are fourteen entries, one per metric class above. Keys are exact types, so a
        /// subclass of a listed class is not found.
        /// </summary>
        private static readonly Dictionary<System.Type, string> s_metricTypes = new()
        {
            { typeof(DtoCpuMetric), Cpu },
            { typeof(DtoDiskIOMetric), DiskIO },
            { typeof(DtoMemoryMetric), Memory },
            { typeof(DtoNetworkMetric), Network },
            { typeof(DtoIPTablesMetric), IPTables },
            { typeof(DtoProcstatMetric), Procstat },
            { typeof(DtoS3ServiceMetric), S3Service },
            { typeof(DtoSmartMetric), Smart },
            { typeof(DtoMdRaidMetric), MdstatRaid },
            { typeof(DtoMdDiskMetric), MdstatDisk },
            { typeof(DtoSmartClientPoolMetric), SmartClientPool },
            { typeof(DtoCacheStatusMetric), SmartClientCacheStatus },
            { typeof(DtoHttpResponseMetric), HttpResponse },
            { typeof(DtoUpdaterResponseMetric), UpdaterResponse },
        };

        /// <summary>
        /// The type is looked up exactly. When throwIfNotFound is false, an unknown type returns
        /// the text "(none)", not null. A null type throws ArgumentNullException from TryGetValue
        /// whatever the flag is.
        /// </summary>
        public static string GetResourceGroup(System.Type type, bool throwIfNotFound = true)
        {
            if (s_metricTypes.TryGetValue(type, out var group))
            {
                return group;
            }

            if (throwIfNotFound)
            {
                throw new System.InvalidOperationException($"Resource group for the specified type '{type}' not found.");
            }

            return "(none)";
        }

        /// <summary>
        /// The reverse lookup scans the dictionary linearly. Every group value is distinct, so the
        /// first match is the only match. The comparison is ordinal and case-sensitive, and null
        /// matches nothing. Example: "mem" yields typeof(DtoMemoryMetric), and "MEM" throws or
        /// returns null depending on the flag.
        /// </summary>
        public static System.Type GetResourceGroupType(string resGroup, bool throwIfNotFound = true)
        {
            foreach (var (type, group) in s_metricTypes)
            {
                if (group == resGroup)
                {
                    return type;
                }
            }

            if (throwIfNotFound)
            {
                throw new System.InvalidOperationException("Type for the specified resource group '" + resGroup + "' not found.");
            }

            return null;
        }
    }

    #endregion
}
