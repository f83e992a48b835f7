/*
 * Configures NLog for the platform and hands out loggers named after the calling class. Initialize
 * builds an asynchronous file target and a console target from the Log settings. SetLogSettings
 * later changes the file rule's level and the log rotation, and ApplyPluginLogProfiles inserts
 * per-namespace rules for a component. All three change shared state under s_sync and end with
 * ReconfigExistingLoggers, so loggers taken earlier follow the new rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using NLog.Targets.Wrappers;
using DraroVia.Common.Log.Configuration;
using DraroVia.Common.Log.Configuration.Profile;
using DraroVia.Common.Log.Configuration.Settings;
using DraroVia.Common.Log.Extensions.Internal;
using DraroVia.Common.Log.Internal;

namespace DraroVia.Common.Log
{
    /// <summary>
    /// Platform logging: NLog loggers, configured from the "Log" section of the application settings.
    /// Loggers may be taken before <see cref="Initialize"/>; they follow the configuration once it is set up.
    /// </summary>
    public static class PlatformLogManager
    {
        /// <summary>
        /// Fields are separated by pipes. The exception text with its stack trace is appended on a
        /// new line only when the event carries an exception.
        /// </summary>
        private const string DefaultLayout =
            "${longdate}|${level:uppercase=true}|${threadid}|${logger}${trace-id}|${message}${onexception:${newline}${exception:format=tostring}}";

        private static readonly object s_sync = new object();
        /// <summary>
        /// Null until Initialize runs. Until then, GetLogSettings reports no rotation settings and
        /// SetLogSettings changes only the level.
        /// </summary>
        private static TargetManager s_targetManager;
        private static LogLevel s_logLevel = LogLevel.Info;

        static PlatformLogManager()
        {
            // Calling a member of Utils runs its static constructor, which registers
            // TraceIdLayoutRenderer before Initialize parses the default layout.
            Utils.RegisterExtensions();
        }

        public static bool ShowSensitiveData => GeneralLogSettings.ShowSensitiveData;

        public static string SensitiveDataPlaceholder => LogConstants.SensitiveDataPlaceholder;

        /// <summary>
        /// Returns the logger named after the calling class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetDefaultLogger() => LogManager.GetLogger(Utils.GetCallerClassName(0));

        public static Logger GetDefaultLogger(string name) => LogManager.GetLogger(name);

        /// <summary>
        /// Sets up NLog from the "Log" section of <paramref name="appConfig"/>: the file target <c>dbg_default</c>
        /// and the console target <c>console_log</c>, levels, log rotation, captions and sensitive data settings.
        /// </summary>
        public static void Initialize(IConfiguration appConfig)
        {
            LogSettings settings = ReadSettings(appConfig);
            if (string.IsNullOrWhiteSpace(settings.FileName))
            {
                // Example: a process whose domain is called Host, running from /srv/app, logs to
                // /srv/app/Logs/Host.log.
                settings.FileName = Path.Combine(AppContext.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName + ".log");
            }

            lock (s_sync)
            {
                GeneralLogSettings.ShowSensitiveData = settings.ShowSensitiveData;
                // An unset length takes the default first; any value below the minimum is then
                // raised to the minimum.
                GeneralLogSettings.MaxOneLineMessageLen = Math.Max(settings.MaxOneLineMessageLen ?? LogConstants.DefaultOneLineMessageLen,
                    LogConstants.MinOneLineMessageLen);
                s_logLevel = settings.GetLogLevel();

                Utils.SetupIndentedJsonConverter(LogManager.LogFactory);
                LogManager.Configuration = CreateConfiguration(settings);

                s_targetManager = new TargetManager();
                s_targetManager.ApplyLogSettings(settings);
                if (settings.DisableConsoleOutput)
                {
                    s_targetManager.DisableConsoleOutput();
                }

                s_targetManager.EnableLogCaptions();
                // Makes loggers taken before this call follow the rules just built.
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Returns the current application log level and log rotation.
        /// </summary>
        public static LogSettingsInfo GetLogSettings()
        {
            return new LogSettingsInfo { LogLevel = s_logLevel, LogRotateConfig = s_targetManager?.GetLogRotateSettings() };
        }

        /// <summary>
        /// Changes the application log level and the log rotation options that are set in <paramref name="settings"/>.
        /// </summary>
        public static void SetLogSettings(LogSettingsInfo settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            lock (s_sync)
            {
                // A null level leaves the level and the rules unchanged; the other settings are
                // still passed to the target manager.
                if (settings.LogLevel != null)
                {
                    s_logLevel = settings.LogLevel;
                    foreach (var rule in LogManager.Configuration?.GetLoggingRules() ?? Enumerable.Empty<LoggingRule>())
                    {
                        // Only the rule named AllRuleName, which CreateConfiguration attaches to
                        // the file target, takes the new level; the console rule and the plugin
                        // profile rules keep theirs.
                        if (rule.RuleName == LogConfigurationConstants.NLog.AllRuleName)
                        {
                            // Enables the new level and every level above it up to Fatal; for
                            // example, Warn enables Warn, Error and Fatal.
                            rule.SetLoggingLevels(settings.LogLevel, LogLevel.Fatal);
                        }
                    }
                }

                s_targetManager?.ApplyLogSettings(settings);
                LogManager.ReconfigExistingLoggers();
            }
        }

        /// <summary>
        /// Applies the profile levels configured for the component in "Log:Plugins" to the namespaces of its log profiles.
        /// </summary>
        public static void ApplyPluginLogProfiles(IConfigurationRoot appConfig, string componentName, IEnumerable<ILogProfile> profiles)
        {
            // Settings are read again from appConfig, and the component is matched by its exact,
            // case-sensitive name.
            LogPluginSettings pluginSettings = ReadSettings(appConfig).Plugins.FirstOrDefault(p => p.Name == componentName);
            if (pluginSettings == null || profiles == null)
            {
                return;
            }

            lock (s_sync)
            {
                LoggingConfiguration config = LogManager.Configuration;
                if (s_targetManager == null || config == null)
                {
                    return;
                }

                foreach (LogProfileSettings profileSettings in pluginSettings.Profiles)
                {
                    ILogProfile profile = profiles.FirstOrDefault(p => p.Name == profileSettings.Name);
                    if (profile == null)
                    {
                        continue;
                    }

                    // Example: component Sync with profile Db gives the rule name Sync:Db.
                    // Removing rules with that name first lets a second call replace them instead
                    // of adding duplicates.
                    string ruleName = componentName + ":" + profile.Name;
                    config.LoggingRules.Where(r => r.RuleName == ruleName).ToList().ForEach(r => config.LoggingRules.Remove(r));

                    LogLevel level = profileSettings.LogLevel ?? LogLevel.Info;
                    foreach (string ns in profile.Namespaces)
                    {
                        // The pattern ns.* matches loggers whose names start with the namespace
                        // and a dot. Final with FinalMinLevel makes this rule decide for those
                        // loggers: events below the level are dropped and the rest stop here, so
                        // the profile level overrides the catch-all rules.
                        var rule = new LoggingRule(ruleName) { LoggerNamePattern = ns + ".*", Final = true, FinalMinLevel = level };
                        rule.EnableLoggingForLevels(level, LogLevel.Fatal);
                        s_targetManager.AddTargetsToRule(rule);
                        // Inserted at the front so that it is evaluated before the catch-all rules
                        // from CreateConfiguration.
                        config.LoggingRules.Insert(0, rule);
                    }
                }

                LogManager.ReconfigExistingLoggers();
            }
        }

        private static LogSettings ReadSettings(IConfiguration appConfig)
        {
            // A null configuration or a missing section gives default settings.
            return appConfig?.GetSection(LogConfigurationConstants.SettingsRootPath).Get<LogSettings>() ?? new LogSettings();
        }

        private static LoggingConfiguration CreateConfiguration(LogSettings settings)
        {
            var config = new LoggingConfiguration();
            // The file target takes a suffixed name because the asynchronous wrapper around it
            // takes the configured target name, and the rules below write through that wrapper.
            var file = new FileTarget(LogConfigurationConstants.NLog.Targets.FileName + "_file")
            {
                FileName = settings.FileName,
                Layout = Utils.GetDefaultLayout(),
                KeepFileOpen = true
            };
            var fileAsync = new AsyncTargetWrapper(LogConfigurationConstants.NLog.Targets.FileName, file);
            var console = new ConsoleTarget(LogConfigurationConstants.NLog.Targets.ConsoleName) { Layout = Utils.GetDefaultLayout() };
            config.AddTarget(fileAsync);
            config.AddTarget(console);

            // This rule has no targets and is added ahead of the catch-all rules, so it filters
            // Microsoft loggers before those rules write them.
            if (settings.DisableWebHostLogging)
            {
                // ASP.NET host messages below Warn are dropped.
                config.LoggingRules.Add(new LoggingRule(LogConfigurationConstants.NLog.RestRuleName)
                    { LoggerNamePattern = "Microsoft.*", FinalMinLevel = LogLevel.Warn });
            }

            // The file rule takes the application level and the console rule its own console
            // level, both up to Fatal; SetLogSettings finds the file rule by its RuleName.
            config.AddRule(new LoggingRule("*", settings.GetLogLevel(), LogLevel.Fatal, fileAsync)
                { RuleName = LogConfigurationConstants.NLog.AllRuleName });
            config.AddRule(new LoggingRule("*", settings.GetConsoleLogLevel(), LogLevel.Fatal, console)
                { RuleName = LogConfigurationConstants.NLog.ConsoleRuleName });
            return config;
        }

        /// <summary>
        /// Building blocks for log factories other than the platform's own.
        /// </summary>
        public static class Utils
        {
            static Utils()
            {
                // Runs once, on first use of Utils, and registers TraceIdLayoutRenderer globally
                // under its Name.
                LogManager.Setup().SetupExtensions(e => e.RegisterLayoutRenderer<TraceIdLayoutRenderer>(TraceIdLayoutRenderer.Name));
            }

            /// <summary>
            /// Registers the platform layout renderers (done once, by the static constructor).
            /// </summary>
            internal static void RegisterExtensions()
            {
            }

            public static string GetHeader() => LogCaptions.GetHeader(evaluate: false);

            public static string GetFooter() => LogCaptions.GetFooter(evaluate: false);

            public static Layout GetDefaultLayout() => Layout.FromString(DefaultLayout);

            /// <summary>
            /// Returns a function that gives the full name of the class calling the method that calls the function.
            /// </summary>
            public static Func<string> GetClassFullNameDelegate() => () => GetCallerClassName(1);

            public static void SetupIndentedJsonConverter(LogFactory logFactory)
            {
                logFactory.Setup().SetupSerialization(s => s.RegisterJsonConverter(IndentedJsonConverter.Default));
            }

            /// <summary>
            /// Full name of the first class on the call stack outside the log manager, after skipping <paramref name="skipFrames"/> frames.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static string GetCallerClassName(int skipFrames)
            {
                foreach (StackFrame frame in new StackTrace(false).GetFrames())
                {
                    Type type = frame.GetMethod()?.DeclaringType;
                    // Lambdas, async methods and iterators run in compiler-generated nested types,
                    // so the walk climbs to the declaring class whose code created them.
                    while (type?.DeclaringType != null && type.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        type = type.DeclaringType;
                    }

                    // Frames of this class and of PlatformLogManager never count, and
                    // short-circuit evaluation decrements skipFrames only for frames outside them.
                    // Example for GetClassFullNameDelegate: the lambda maps to Utils and is
                    // skipped, the method that invokes the function uses the one skip, and that
                    // method's caller is returned.
                    if (type == null || type == typeof(PlatformLogManager) || type == typeof(Utils) || skipFrames-- > 0)
                    {
                        continue;
                    }

                    // The open generic definition is used so the name carries no type arguments;
                    // for example, Ns.Cache`1.
                    return (type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName;
                }

                // Fallback when every frame belongs to the log manager or has no method.
                return nameof(PlatformLogManager);
            }
        }
    }
}
