/*
 * Holds the string keys shared by the metric models. They cover the top-level names of request and
 * metric properties, the field and tag names looked up in a metric's Fields and Tags maps, the
 * plugin names that PluginTypeExtensions maps to PluginType values, and the metric type names used
 * as enum serialization values. DataMember attributes on SaveTelegrafMetricsRequest and
 * TelegrafMetric take these constants, so editing one changes the serialized names.
 */
namespace MiveRel.MetricsStore.InterfaceProvider.Models
{
    /// <summary>
    /// These are const values, so referencing assemblies embed the strings at compile time and must
    /// be rebuilt to see a change.
    /// </summary>
    public static class MetricKeys
    {
        /// <summary>
        /// Metrics key constant.
        /// </summary>
        public const string Metrics = "metrics";

        /// <summary>
        /// Metric name key constant.
        /// </summary>
        public const string Name = "name";

        /// <summary>
        /// Timestamp key constant.
        /// </summary>
        public const string Timestamp = "timestamp";

        /// <summary>
        /// Tags key constant.
        /// </summary>
        public const string TagsMap = "tags";

        /// <summary>
        /// Fields key constant.
        /// </summary>
        public const string FieldsMap = "fields";

        /// <summary>
        /// Fields constant map.
        /// </summary>
        public static class Fields
        {
            /// <summary>
            /// The same text "name" also appears as the top-level Name key and as Tags.Name; they
            /// do not collide because each is looked up in a different map.
            /// </summary>
            public const string Name = "name";

            public const string Operation = "operation";
            public const string Timestamp = "timestamp";
            public const string Time = "time";
            public const string Param = "param";

            public const string ExitStatus = "exit_status";
            public const string HealthOk = "health_ok";
            public const string Running = "running";

            /// <summary>
            /// Message, Msg and ErrorMsg are three distinct keys, so a lookup by one of them never
            /// finds a value stored under another.
            /// </summary>
            public const string Message = "message";
            public const string Msg = "msg";
            public const string ErrorMsg = "error_msg";

            public const string Synchronized = "synchronized";
            public const string Active = "active";
            public const string ReadOnly = "read_only";
            public const string Faulty = "faulty";
            public const string Spare = "spare";
            public const string Replacement = "replacement";
            public const string WriteMostly = "write_mostly";
            public const string DiskCount = "disk_count";
        }

        /// <summary>
        /// Plugins constant map.
        /// </summary>
        public static class Plugins
        {
            /// <summary>
            /// Each of these strings is a key in PluginTypeExtensions' name map. A metric's
            /// plugin_name tag must hold one of them exactly for TelegrafMetric.PluginName to
            /// accept it. For example, "smartclient_pool" resolves to PluginType.SmartClientPools,
            /// and "CPU" resolves to Unknown.
            /// </summary>
            public const string Cpu = "cpu";
            public const string DiskIO = "diskio";
            public const string Mem = "mem";
            public const string Net = "net";
            public const string Procstat = "procstat";
            public const string Smart = "smart";
            public const string IPTables = "iptables";
            public const string Timedatectl = "timedatectl";
            public const string Mdstat = "mdstat";
            public const string MdstatRaid = "mdstatraid";
            public const string MdstatDisk = "mdstatdisk";
            public const string SmartClientPool = "smartclient_pool";
            public const string SmartClientCacheStatus = "smartclient_cache_status";
            public const string HttpResponse = "http_response";
            public const string UpdaterResponse = "updater_response";
        }

        /// <summary>
        /// Tags constant map.
        /// </summary>
        public static class Tags
        {
            /// <summary>
            /// TelegrafMetric reads plugin_name through the Tags indexer and host through GetTag,
            /// so a metric missing either key throws KeyNotFoundException when PluginName, Plugin
            /// or HostName is read.
            /// </summary>
            public const string MachineUuid = "machine_uuid";
            public const string Host = "host";
            public const string PluginName = "plugin_name";

            /// <summary>
            /// Like the ID_SERIAL entries, this key keeps its upper-case letters, and an ordinal
            /// string lookup needs that exact casing to match.
            /// </summary>
            public const string UtcOffset = "UTC_offset";
            public const string Id = "id";
            public const string Level = "level";
            public const string Severity = "severity";
            public const string Source = "source";

            public const string Device = "device";
            public const string SystemdUnit = "systemd_unit";

            public const string Wwn = "wwn";
            public const string SerialNo = "serial_no";
            public const string Capacity = "capacity";
            public const string Model = "model";
            public const string Serial = "serial";

            public const string IdSerial = "ID_SERIAL";
            public const string IdSerialShort = "ID_SERIAL_SHORT";
            public const string IdWwn = "ID_WWN";

            public const string Name = "name";
            public const string Interface = "interface";

            public const string Chain = "chain";
            public const string RuleId = "ruleid";

            public const string Total = "total";
            public const string Available = "available";
            public const string UsageIdle = "usage_idle";
            public const string BytesRecv = "bytes_recv";
            public const string BytesSent = "bytes_sent";
            public const string ReadBytes = "read_bytes";
            public const string WriteBytes = "write_bytes";
            public const string Reads = "reads";
            public const string Writes = "writes";

            public const string Bytes = "bytes";
            public const string Value = "value";

            public const string Personality = "personality";
            public const string Md = "md";
            public const string Disk = "disk";
            public const string Number = "number";
            public const string ResyncTimeLeft = "resync_time_left";
        }

        /// <summary>
        /// Types constant map.
        /// </summary>
        public static class Types
        {
            /// <summary>
            /// These are the EnumMember values of TelegrafMetricType, so a metric whose "name" key
            /// holds "metric" becomes PerfMetric (and therefore Gauge), and "unknown" becomes
            /// Unknown.
            /// </summary>
            public const string Unknown = "unknown";
            public const string Metric = "metric";
        }
    }
}
