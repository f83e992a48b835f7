/*
 * Extension methods for reading and changing an NLog configuration. GetLoggingRules flattens
 * top-level rules and their direct children, optionally skipping rules named by the rest constant.
 * GetLogRotateConfig copies a file target's archive settings into a LogRotateInfo as strings, and
 * ApplyLogRotate writes such settings back, from a LogRotateInfo or from name and value pairs,
 * through one shared NLogFileTargetHelper built on first use.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using DraroVia.Common.Log.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Common.Log.Extensions.Internal
{

    internal static class NLogConfigurationExtensions
    {
        /// <summary>
        /// Iterator method: the null check runs only when enumeration starts, not at the call.
        /// </summary>
        public static IEnumerable<LoggingRule> GetLoggingRules(this LoggingConfiguration config, bool includeRestRules = false)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            foreach (var rule in config.LoggingRules)
            {
                // skip rest rules if not included param is set
                if (!includeRestRules && rule.RuleName == LogConfigurationConstants.NLog.RestRuleName)
                {
                    continue;
                }

                yield return rule;
                // Only one level of children is yielded; a skipped rest rule also skips its
                // children.
                foreach (var child in rule.ChildRules)
                {
                    yield return child;
                }
            }
        }

        public static LogRotateInfo GetLogRotateConfig(this FileTarget fileTarget)
        {
            if (fileTarget == null)
            {
                throw new ArgumentNullException(nameof(fileTarget));
            }

            // Numeric, enum and bool values become their ToString text; ArchiveFileName stays null
            // when the target has none.
            return new LogRotateInfo()
            {
                ArchiveAboveSize = fileTarget.ArchiveAboveSize.ToString(),
                ArchiveDateFormat = fileTarget.ArchiveDateFormat,
                ArchiveFileName = fileTarget.ArchiveFileName?.ToString(),
                ArchiveNumbering = fileTarget.ArchiveNumbering.ToString(),
                ArchiveOldFileOnStartup = fileTarget.ArchiveOldFileOnStartup.ToString(),
                MaxArchiveFiles = fileTarget.MaxArchiveFiles.ToString(),
            };
        }

        /// <summary>
        /// Built once on first access and shared by all calls; Lazy's default mode makes that
        /// creation thread-safe.
        /// </summary>
        private static readonly Lazy<NLogFileTargetHelper> s_fileTargetHelper =
            new Lazy<NLogFileTargetHelper>(() => new NLogFileTargetHelper());


        /// <summary>
        /// Overwrites specified properties with new values.
        /// </summary>
        public static void ApplyLogRotate(this FileTarget fileTarget, LogRotateInfo config)
        {
            if (fileTarget == null)
            {
                throw new ArgumentNullException(nameof(fileTarget));
            }

            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // The six keys are names from NLogFileTargetAttributes, so the helper finds a property
            // for each; a null field is skipped by the other overload and leaves that property as
            // it was.
            var options = new List<KeyValuePair<string, string>>(6)
            {
                KeyValue(NLogFileTargetAttributes.ArchiveFileNameAttr, config.ArchiveFileName),
                KeyValue(NLogFileTargetAttributes.ArchiveNumberingAttr, config.ArchiveNumbering),
                KeyValue(NLogFileTargetAttributes.ArchiveAboveSizeAttr, config.ArchiveAboveSize),
                KeyValue(NLogFileTargetAttributes.ArchiveOldFileOnStartupAttr, config.ArchiveOldFileOnStartup),
                KeyValue(NLogFileTargetAttributes.ArchiveDateFormatAttr, config.ArchiveDateFormat),
                KeyValue(NLogFileTargetAttributes.MaxArchiveFilesAttr, config.MaxArchiveFiles),
            };

            fileTarget.ApplyLogRotate(options);
        }

        /// <summary>
        /// Overwrites specified properties with new values.
        /// </summary>
        public static void ApplyLogRotate(this FileTarget fileTarget, IEnumerable<KeyValuePair<string, string>> logRotate)
        {
            if (fileTarget == null)
            {
                throw new ArgumentNullException(nameof(fileTarget));
            }

            if (logRotate == null)
            {
                throw new ArgumentNullException(nameof(logRotate));
            }

            // Returning here avoids building the helper when there is nothing to apply.
            if (!logRotate.Any())
            {
                return;
            }

            var helper = s_fileTargetHelper.Value;
            foreach (var pair in logRotate)
            {
                if (pair.Value == null)
                {
                    continue;
                }

                // An unknown key throws ArgumentException and an unparsable value
                // InvalidOperationException; pairs handled earlier in the sequence stay applied.
                helper.SetOption(fileTarget, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Shorthand for building the option list above.
        /// </summary>
        internal static KeyValuePair<string, string> KeyValue(string option, string value)
            => new KeyValuePair<string, string>(option, value);
    }

}
