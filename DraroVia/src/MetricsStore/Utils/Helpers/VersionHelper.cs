using System;

namespace MetricsStore.Utils.Helpers
{
    public static class VersionHelper
    {
        /// <summary>
        /// Compared specified software versions (strings)
        /// </summary>
        /// <returns><value>-1</value> if vers1 is smaller than vers2, 
        /// <value>0</value> if both equal or <value>1</value> if vers1 larger than vers2</returns>
        public static int CompareVersions(string vers1, string vers2)
        {
            // Empty is smaller than anything
            if (string.IsNullOrEmpty(vers1) && !string.IsNullOrEmpty(vers2)) return -1;
            if (!string.IsNullOrEmpty(vers1) && string.IsNullOrEmpty(vers2)) return 1;
            if (string.IsNullOrEmpty(vers1) && string.IsNullOrEmpty(vers2)) return 0;

            if (vers1.Equals(vers2)) return 0;

            // Empty segments are dropped, so "1..2" compares like "1.2".
            var vers1Array = vers1.Split('.', StringSplitOptions.RemoveEmptyEntries);
            var vers2Array = vers2.Split('.', StringSplitOptions.RemoveEmptyEntries);
            var commonLength = Math.Min(vers1Array.Length, vers2Array.Length);
            for (int i = 0; i < commonLength; i++)
            {
                // Numeric when both segments parse, so "1.10" is greater than "1.9"; otherwise a
                // case-insensitive text comparison.
                var comp = int.TryParse(vers1Array[i], out var num1) && int.TryParse(vers2Array[i], out var num2)
                    ? num1.CompareTo(num2)
                    : string.Compare(vers1Array[i], vers2Array[i], StringComparison.InvariantCultureIgnoreCase);
                if (comp != 0) return comp;
            }

            if (vers1Array.Length == vers2Array.Length) return 0; // e.g. "1.2" and "1.02"
            // With an equal common prefix the version with more segments is larger: "1.2" is less
            // than "1.2.0".
            if (vers1Array.Length < vers2Array.Length) return -1;

            return 1;
        }

    }
}
