/*
 * Describes a batch of untyped metrics to save, with its target table, record TTL and
 * instant-table flag, and validates table names.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MiveRel.MetricsStore.Performance.Client.DTO
{
    public sealed class DtoSaveMetricsRequest
    {
        /// <summary>
        /// A valid name has 3 to 32 characters: a lowercase letter, then 1 to 30 lowercase letters,
        /// digits or underscores, then a lowercase letter or digit. For example, "cpu_1" passes,
        /// while "_cpu" and "ab" fail. Passing a null name to IsMatch throws.
        /// </summary>
        private static readonly Regex s_nameRegex = new Regex("^[a-z][a-z0-9_]{1,30}[a-z0-9]$");

        public static bool ValidateTableName(string tableName) => s_nameRegex.IsMatch(tableName);

        public string TableName { get; set; }
        public bool SaveToInstant { get; set; }
        public int RecordTtl { get; set; }
        public IEnumerable<DtoMetricInternal> Metrics { get; set; }
    }
}
