/*
 * Turns a size text such as "512 MiB" into a byte count. It uppercases the text, strips spaces,
 * splits the leading number from the letters after it, maps the unit spelling to a canonical
 * binary unit and multiplies. Any failure, including null input, is logged and yields 0, so a
 * result of 0 can mean either a zero size or unparsable input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using DraroVia.Common.Log;

namespace MetricsStore.Utils.Helpers
{
    public static class MemoryUnitsHelper
    {
        /// <summary>
        /// The pattern is anchored only at the start, so text after the unit letters is ignored;
        /// for example "10MB/S" reads as 10 MB.
        /// </summary>
        private static readonly string _regexpToSplit = @"(^[\d.,]+)([a-zA-Z]+)";

        /// <summary>
        /// Decimal-looking names map to the same binary units as the IEC ones, so "KB" and "KIB"
        /// both mean 1024.
        /// </summary>
        private static readonly Dictionary<string, string> _unitNamesVariants = new Dictionary<string, string>
        {
            { "BYTES", "B" },
            { "B", "B" },
            { "KIB", "KB" },
            { "KB", "KB" },
            { "MIB", "MB" },
            { "MB", "MB" },
            { "GB", "GB" },
            { "GIB", "GB" },
        };

        private static readonly Dictionary<string, double> _unitsMultiplicator = new Dictionary<string, double>
        {
            { "B", 1 },
            { "KB", 1024 },
            { "MB", 1024 * 1024 },
            { "GB", 1024 * 1024 * 1024 }
        };

        public static double ConvertToBytes(string memorySizeString)
        {
            try
            {
                // Unify memorySizeString
                memorySizeString = memorySizeString.ToUpperInvariant().Replace(" ", string.Empty);

                var match = Regex.Match(memorySizeString, _regexpToSplit);

                if (match.Groups.Count < 3)
                {
                    throw new ArgumentException($"Could not parse input memory size! [input: '{memorySizeString}']");
                }

                var memoryValue = match.Groups[1].Value;
                var memoryUnit = match.Groups[2].Value;
                // Input that does not match the pattern leaves this group empty, so it is rejected
                // here as an unrecognized unit.
                if (!_unitNamesVariants.ContainsKey(memoryUnit))
                {
                    throw new ArgumentException($"Unrecognized memory unit! [input: '{memoryUnit}']");
                }

                memoryUnit = _unitNamesVariants[memoryUnit];

                // Thousands separators are accepted, so "1,024KB" parses to 1024 and yields
                // 1048576.
                if (!double.TryParse(memoryValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                {
                    throw new ArgumentException($"Unrecognized memory value - could not parse to a number! [value: '{memoryValue}']");
                }

                // Example: "1.5 GiB" becomes "1.5GIB", splits into "1.5" and "GIB", maps to "GB"
                // and gives 1.5 * 1073741824 = 1610612736.
                return value * _unitsMultiplicator[memoryUnit];
            }
            catch (Exception ex)
            {
                PlatformLogManager.GetDefaultLogger().Error(ex, "Failed to convert memory size value to bytes!");
                
                return 0;
            }
        }
    }
}
