/*
 * Identifies metric plugins by number and converts between those numbers and plugin name strings.
 * Values below 1000 count as Telegraf plugins and values below 2000 as metrics plugins, and both
 * checks exclude Unknown and negatives. A name map built once from MetricKeys.Plugins drives
 * name-to-type lookups, and its inversion drives type-to-name lookups. A lookup that misses falls
 * back to Unknown or to the enum's own text.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;

namespace MiveRel.MetricsStore.InterfaceProvider.Models
{
    public enum PluginType
    {
        Unknown = 0,
        Cpu = 1,
        DiskIO = 2,
        Mem = 3,
        Net = 4,
        Procstat = 5,
        Smart = 6,
        /// <summary>
        /// SmartRaw shares the value 6 with Smart, so the two are indistinguishable at runtime, and
        /// GetPluginName returns "smart" for either.
        /// </summary>
        SmartRaw = Smart,
        IPTables = 7,
        /// <summary>
        /// Numbering from 1001 keeps these members out of IsTelegrafPlugin while keeping them
        /// inside IsMetricsPlugin.
        /// </summary>
        Timedatectl = 1001,
        Mdstat = 1002,
        MdstatRaid = 1003,
        MdstatDisk = 1004,

        SmartClientPools = 1005,
        SmartClientCacheStatus = 1006,

        HttpResponse = 1007,
        UpdaterResponse = 1008,
    }

    public static class PluginTypeExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsTelegrafPlugin(this PluginType plugin)
        {
            // Cpu (1) gives true; Timedatectl (1001) gives false.
            return plugin > PluginType.Unknown && (int)plugin < 1000;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsMetricsPlugin(this PluginType plugin)
        {
            // UpdaterResponse (1008) gives true; Unknown (0) gives false.
            return plugin > PluginType.Unknown && (int)plugin < 2000;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToPluginNameString(this PluginType plugin)
        {
            return GetPluginName(plugin);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsMdstat(this PluginType plugin)
        {
            switch (plugin)
            {
                case PluginType.Mdstat:
                case PluginType.MdstatRaid:
                case PluginType.MdstatDisk:
                    {
                        return true;
                    }
            }

            return false;
        }

        public static PluginType GetPluginType(string name)
        {
            // The lookup is case-sensitive, so "CPU" returns Unknown; a null name makes
            // Dictionary.TryGetValue throw ArgumentNullException.
            if (NameTypeMap.TryGetValue(name, out PluginType type))
                return type;

            return PluginType.Unknown;
        }

        public static string GetPluginName(PluginType plugin)
        {
            if (TypeNameMap.TryGetValue(plugin, out string name))
                return name;

            // Members not in the map fall back to their enum name, so Unknown gives "Unknown" and
            // an undefined value such as 42 gives "42".
            return plugin.ToString();
        }

        /// <summary>
        /// Static initializers run in textual order, so this must stay above TypeNameMap; otherwise
        /// ToDictionary would run on null and the type initializer would fail.
        /// </summary>
        private static readonly Dictionary<string, PluginType> NameTypeMap = GetPluginNameTypeMap();

        /// <summary>
        /// ToDictionary throws on a duplicate key, so each PluginType may appear only once in the
        /// name map; a second name for Smart would break type initialization.
        /// </summary>
        private static readonly Dictionary<PluginType, string> TypeNameMap = NameTypeMap.ToDictionary(
            k => k.Value, v => v.Key);

        /// <summary>
        /// A new dictionary is built on every call, so callers can modify the result without
        /// touching the cached maps.
        /// </summary>
        public static Dictionary<string, PluginType> GetPluginNameTypeMap()
        {
            return new Dictionary<string, PluginType>
            {
                { MetricKeys.Plugins.Cpu, PluginType.Cpu },
                { MetricKeys.Plugins.DiskIO, PluginType.DiskIO },
                { MetricKeys.Plugins.Mem, PluginType.Mem },
                { MetricKeys.Plugins.Net, PluginType.Net },
                { MetricKeys.Plugins.IPTables, PluginType.IPTables },
                { MetricKeys.Plugins.Procstat, PluginType.Procstat },
                { MetricKeys.Plugins.Smart, PluginType.Smart },
                { MetricKeys.Plugins.Timedatectl, PluginType.Timedatectl },
                { MetricKeys.Plugins.Mdstat, PluginType.Mdstat },
                { MetricKeys.Plugins.MdstatRaid, PluginType.MdstatRaid },
                { MetricKeys.Plugins.MdstatDisk, PluginType.MdstatDisk },

                { MetricKeys.Plugins.SmartClientPool, PluginType.SmartClientPools },
                { MetricKeys.Plugins.SmartClientCacheStatus, PluginType.SmartClientCacheStatus },

                { MetricKeys.Plugins.HttpResponse, PluginType.HttpResponse },
                { MetricKeys.Plugins.UpdaterResponse, PluginType.UpdaterResponse }
            };
        }
    }
}
