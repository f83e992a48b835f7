/*
 * Holds the resampling configuration: the tables that samples are saved to, and for each plugin
 * the fields to resample. Each field carries a kind (gauge or counter) and a data type (integer or
 * float). The constructor fills in the default tables and default entries for five plugins.
 * Counter fields feed rate conversion, and gauge fields are taken as they are.
 */
using Microsoft.Extensions.Options;
using MiveRel.MetricsStore.Performance.Client.Options;
using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options
{
    internal sealed class MetricResamplerOptions
    {
        /// <summary>
        /// This describes one plugin. Name and field names are trimmed and lowercased by
        /// MetricResamplerOptionsHelper.FixMistakes. Tag is set only for plugins whose metrics
        /// carry an identifying tag, such as interface or wwn.
        /// </summary>
        internal sealed class PluginOptions
        {
            public string Name { get; set; }
            public string Tag { get; set; }
            public FieldOptions[] Fields { get; set; }
        }
        
        /// <summary>
        /// This describes one field of a plugin. Its TagValue is trimmed by FixMistakes.
        /// </summary>
        internal sealed class FieldOptions
        {
            public string Name { get; set; }
            public FieldType Type { get; set; }
            public FieldDataType DataType { get; set; }
            public string TagValue { get; set; }
        }

        /// <summary>
        /// MetricFieldTypeConverter converts between these two values, and it treats anything other
        /// than Integer as Float.
        /// </summary>
        internal enum FieldDataType
        {
            Integer,
            Float,
        }

        /// <summary>
        /// None is an alias that shares Gauge's underlying value, so the two cannot be told apart
        /// at runtime. MetricFieldCounterConverter rejects both.
        /// </summary>
        internal enum FieldType
        {
            Gauge,
            Counter,
            None = Gauge
        }

        /// <summary>
        /// MetricSampleStore builds one buffer per table keyed by Name, and resampler group ids
        /// must match these names.
        /// </summary>
        public TableOptions[] Tables { get; set; }
        public PluginOptions[] Plugins { get; set; }

        public MetricResamplerOptions()
        {
            // The defaults apply unless configuration binding replaces the arrays.
            Tables = TableOptions.DefaultMetricsTables;
            Plugins = new[]
            {
                new PluginOptions
                {
                    // Memory total and available are integer gauges and need no rate conversion.
                    Name = "mem",
                    Fields = new[]
                    {
                        new FieldOptions
                        {
                            Name = "total",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Gauge
                        },
                        new FieldOptions
                        {
                            Name = "available",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Gauge
                        }
                    }
                },
                new PluginOptions
                {
                    Name = "cpu",
                    Fields = new[]
                    {
                        new FieldOptions
                        {
                            // CPU idle usage is already a floating-point gauge.
                            Name = "usage_idle",
                            DataType = FieldDataType.Float,
                            Type = FieldType.Gauge
                        }
                    }
                },
                new PluginOptions
                {
                    Name = "net",
                    Tag = "interface",
                    Fields = new[]
                    {
                        new FieldOptions
                        {
                            Name = "bytes_recv",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        },
                        new FieldOptions
                        {
                            Name = "bytes_sent",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        }
                    }
                },
                new PluginOptions
                {
                    Name = "iptables",
                    Tag = "ruleid",
                    Fields = new[]
                    {
                        new FieldOptions
                        {
                            Name = "bytes",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        }
                    }
                },
                new PluginOptions
                {
                    Name = "diskio",
                    Tag = "wwn",
                    Fields = new[]
                    {
                        new FieldOptions
                        {
                            Name = "read_bytes",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        },
                        new FieldOptions
                        {
                            Name = "write_bytes",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        },
                        new FieldOptions
                        {
                            Name = "reads",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        },
                        new FieldOptions
                        {
                            Name = "writes",
                            DataType = FieldDataType.Integer,
                            Type = FieldType.Counter
                        }
                    }
                }
            };
        }
    }
}
