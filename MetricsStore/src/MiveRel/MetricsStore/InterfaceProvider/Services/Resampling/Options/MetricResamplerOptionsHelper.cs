/*
 * Normalises and checks resampler options. FixMistakes trims and lowercases the table, plugin and
 * field names and trims TagValue, so that name lookups match. ValidateFieldsOptions requires a
 * non-empty field list whose entries all share one FieldType and one FieldDataType, as a single
 * converter applies one type to all its fields.
 */
using System;
using System.Linq;

namespace MiveRel.MetricsStore.InterfaceProvider.Services.Resampling.Options
{
    internal static class MetricResamplerOptionsHelper
    {
        public static void FixMistakes(MetricResamplerOptions options)
        {
            static string FixName(string name)
            {
                // For example, " Mem " becomes "mem". ToLower uses the current culture.
                return name.Trim().ToLower();
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            // The Tables, Plugins and each Fields array must be non-null, since they are iterated
            // directly.
            foreach (var tableOptions in options.Tables)
            {
                tableOptions.Name = FixName(tableOptions.Name);
            }
            foreach (var pluginOptions in options.Plugins)
            {
                pluginOptions.Name = FixName(pluginOptions.Name);
                foreach (var fieldOptions in pluginOptions.Fields)
                {
                    fieldOptions.Name = FixName(fieldOptions.Name);
                    // TagValue is only trimmed, not lowercased, and null stays null.
                    fieldOptions.TagValue = fieldOptions.TagValue?.Trim();
                }
            }
        }

        public static void ValidateOptions(MetricResamplerOptions options)
        {
            foreach (var pluginOptions in options.Plugins)
            {
            }
        }

        public static void ValidateFieldsOptions(MetricResamplerOptions.FieldOptions[] fieldsOptions)
        {
            if (fieldsOptions == null || fieldsOptions.Length == 0)
            {
                throw new ArgumentException("At least one field name must be defined.", nameof(fieldsOptions));
            }

            // The first field sets the expected kinds. For example, a counter followed by a gauge
            // fails the type check below.
            var fieldType = fieldsOptions[0].Type;
            var fieldDataType = fieldsOptions[0].DataType;
            if (fieldsOptions.Any(i => i.Type != fieldType))
            {
                throw new InvalidOperationException(
                    $"All defined fields must be of the same type '{fieldType}'.");
            }
            if (fieldsOptions.Any(i => i.DataType != fieldDataType))
            {
                throw new InvalidOperationException(
                    $"All defined fields must be of the same data type '{fieldDataType}'.");
            }
        }
    }
}
