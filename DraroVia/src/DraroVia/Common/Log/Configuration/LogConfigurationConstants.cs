/*
 * Holds string constants for the configuration section name, the default log file path, and NLog
 * file, rule and target names. The nested NLog and Targets classes only group these names and hold
 * no state.
 */
namespace DraroVia.Common.Log.Configuration
{
    internal class LogConfigurationConstants
    {
        public const string SettingsRootPath = "Log";
        public const string DefaultLogFileName = "Logs/LanroLia.log";

        public class NLog
        {
            public const string ConfigFileName = "NLog.config";
            public const string InternalFileName = "internal-nlog.txt";
            /// <summary>
            /// GetLoggingRules skips rules with this name unless it is asked to include them.
            /// </summary>
            public const string RestRuleName = "rest";
            public const string AllRuleName = "all";
            public const string ConsoleRuleName = "console_rule";

            public class Targets
            {
                public const string FileName = "dbg_default";

                /// <summary>
                /// File target specified with file name in first placeholder and target name in second one.
                /// </summary>
                public const string FileExpression = "//{0}:target[@name='{1}']";

                public const string ConsoleName = "console_log";
            }
        }
    }
}
