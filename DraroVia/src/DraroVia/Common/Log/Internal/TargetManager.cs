/*
 * Controls the file and console targets of the loaded NLog configuration. The constructor finds
 * both by name, expecting the file target to be an AsyncTargetWrapper around a FileTarget, and
 * starts a file watcher for it. Settings change the wrapped FileTarget's name and rotation, and
 * the watcher is re-pointed after a name change. Once console output is disabled, a flag keeps
 * later captions and rule additions away from the console target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using DraroVia.Common.Log.Configuration;
using DraroVia.Common.Log.Configuration.Settings;
using DraroVia.Common.Log.Extensions.Internal;

namespace DraroVia.Common.Log.Internal
{
    internal sealed class TargetManager
    {
        private readonly AsyncTargetWrapper _file;
        private readonly ConsoleTarget _console;
        private readonly FileTarget _fileWrapped;
        private bool _isConsoleDisabled;

        public TargetManager()
        {
            // The configuration must already be loaded, and the file target must exist and wrap a
            // FileTarget, or the next line throws.
            _file = LogManager.Configuration.FindTargetByName<AsyncTargetWrapper>(LogConfigurationConstants.NLog.Targets.FileName);
            _fileWrapped = (FileTarget) _file.WrappedTarget;
            _console = LogManager.Configuration.FindTargetByName<ConsoleTarget>(LogConfigurationConstants.NLog.Targets.ConsoleName);

            FileTargetWatcherManager.SetWatcherForTarget(_fileWrapped);
        }

        public void ApplyLogSettings(LogSettingsInfo settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (settings.LogRotateConfig != null)
            {
                _fileWrapped.ApplyLogRotate(settings.LogRotateConfig);
            }
        }

        public void ApplyLogSettings(LogSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // A null, empty or whitespace name falls back to the default file name.
            _fileWrapped.FileName = string.IsNullOrWhiteSpace(settings.FileName) ? LogConfigurationConstants.DefaultLogFileName : settings.FileName;
            _fileWrapped.ApplyLogRotate(settings.LogRotate);

            // The watcher for this same target is moved to the new path rather than duplicated.
            FileTargetWatcherManager.SetWatcherForTarget(_fileWrapped);
        }

        public LogRotateInfo GetLogRotateSettings()
        {
            return _fileWrapped.GetLogRotateConfig();
        }

        public void DisableConsoleOutput()
        {
            foreach (LoggingRule rule in LogManager.Configuration.GetLoggingRules(includeRestRules: true))
            {
                rule.Targets.Remove(_console);
            }

            _isConsoleDisabled = true;
        }

        public void EnableLogCaptions()
        {
            // Unevaluated, so each target renders the date itself when it writes the caption.
            string header = LogCaptions.GetHeader(evaluate: false);
            string footer = LogCaptions.GetFooter(evaluate: false);

            if (_isConsoleDisabled == false)
            {
                _console.Header = header;
                _console.Footer = footer;
            }

            _fileWrapped.Header = header;
            _fileWrapped.Footer = footer;
        }

        public bool ContainsTarget(LoggingRule rule)
        {
            return rule != null && rule.Targets.Any(ContainsTarget);
        }

        /// <summary>
        /// Compares with the async wrapper, not the inner FileTarget, since the wrapper is what
        /// AddTargetsToRule puts into rules.
        /// </summary>
        public bool ContainsTarget(Target target)
        {
            return target == _file || target == _console;
        }

        public void AddTargetsToRule(LoggingRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule));
            }

            rule.Targets.Add(_file);

            if (_isConsoleDisabled == false)
            {
                rule.Targets.Add(_console);
            }
        }
    }
}
