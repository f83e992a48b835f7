/*
 * Process-wide settable logging options, with the one-line message limit defaulting to
 * LogConstants.DefaultOneLineMessageLen.
 */
namespace DraroVia.Common.Log.Internal
{
    internal static class GeneralLogSettings
    {
        public static bool ShowSensitiveData { get; set; }

        public static int MaxOneLineMessageLen { get; set; } = LogConstants.DefaultOneLineMessageLen;
    }
}
