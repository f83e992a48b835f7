/*
 * Shared logging values: bounds for one-line message length, the indentation unit and a few fixed
 * strings.
 */
namespace DraroVia.Common.Log.Internal
{
    internal static class LogConstants
    {
        public static readonly int MinOneLineMessageLen = 80;
        public static readonly int DefaultOneLineMessageLen = 256;

        public static readonly int Indentation = 2;
        public static readonly char IndentChar = ' ';
        /// <summary>
        /// Two spaces, built from IndentChar and Indentation.
        /// </summary>
        public static readonly string IndentTab = new string(IndentChar, Indentation);

        public static readonly string SensitiveDataPlaceholder = "*****";

        public static readonly string FormatAsJson = "@";

        public static readonly string TraceIdKey = "__trace-id__";
    }
}
