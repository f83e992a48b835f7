/*
 * Normalizes Mdstat plugin metrics in place and lets other plugins pass untouched. The plugin name
 * becomes mdstatraid when a personality tag exists and mdstatdisk otherwise. Fields named like the
 * bool-typed InfluxDB columns of DtoMdRaidFields or DtoMdDiskFields are converted to bool.
 */
using NLog;
using DraroVia.Common.Log;
using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Processors
{
    internal sealed class MdstatMetricProcessor : IMetricProcessor
    {
        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public void ProcessMetric(TelegrafMetric metric)
        {
            if (metric.Plugin != PluginType.Mdstat)
            {
                return;
            }

            if (metric.TagExists("personality"))
            {
                metric.PluginName = "mdstatraid";
            }
            else
            {
                metric.PluginName = "mdstatdisk";
            }

            // Loops over a copy so that Fields can be written during the loop.
            foreach (KeyValuePair<string, object> item in metric.Fields.ToList())
            {
                if (s_boolFieldNames.Contains(item.Key))
                {
                    try
                    {
                        // Convert.ToBoolean maps 1 to true, 0 to false, null to false, and the
                        // strings 'true' and 'false' in any case. A string such as '1' throws
                        // FormatException, which is logged and leaves the original value in place.
                        metric.Fields[item.Key] = Convert.ToBoolean(item.Value);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to convert value to boolean [field: '{0}', value: '{1}']", item.Key, item.Value);
                    }
                }
            }
        }

        private static readonly HashSet<string> s_boolFieldNames = GetBoolFieldNames();
        private static HashSet<string> GetBoolFieldNames()
        {
            return GetBoolFieldNames(typeof(DtoMdRaidFields))
                .Concat(GetBoolFieldNames(typeof(DtoMdDiskFields)))
                .ToHashSet();
        }

        private static IEnumerable<string> GetBoolFieldNames(Type type)
        {
            // Takes public bool properties (not bool?) that carry a non-empty Column name. Lookups
            // against the resulting set are case-sensitive.
            return type
                .GetProperties()
                .Where(i => i.PropertyType == typeof(bool))
                .Select(i => i.GetCustomAttribute<InfluxDB.Client.Core.Column>()?.Name)
                .Where(i => !string.IsNullOrEmpty(i));
        }
    }
}
