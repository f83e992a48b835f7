/*
 * Builds a lookup from InfluxDB Column names to the properties that carry them, which the Telegraf
 * converter uses to route tag and field keys to typed properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using InfluxDB.Client.Core;

namespace DraroVia.Platform.InterfaceProvider.MStore.Mappers
{
    internal sealed class MapHelper
    {
        public static Dictionary<string, PropertyInfo> GetInfluxMetricMap(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var map = new Dictionary<string, PropertyInfo>();

            // Properties without a Column attribute are skipped. Two properties with the same
            // column name make Add throw, so the names must be unique within a type.
            foreach (var property in type.GetProperties())
            {
                var column = property.GetCustomAttribute<Column>();
                if (column != null)
                {
                    map.Add(column.Name, property);
                }
            }

            return map;
        }
    }
}
