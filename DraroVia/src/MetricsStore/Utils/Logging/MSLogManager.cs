/*
 * Base for log managers that hand out NLog loggers from a held LogFactory. Both GetDefaultLogger
 * overloads read _logFactory, so derived code must set it first, for example from
 * CreateLogFactory. The parameterless overload names the logger after the calling class, using a
 * delegate fetched once from PlatformLogManager.Utils. CreateLogFactory turns LogOptions into a
 * file target, an optional console target and routing rules.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Targets.Wrappers;
using DraroVia.Common.Log;

namespace MetricsStore.Utils.Logging;

/// <summary>
/// Special log manager class, that allows to create platform loggers and get default logger.
/// </summary>
public abstract class MSLogManager
{
    protected LogFactory _logFactory;
    protected volatile LogOptions _options;
    protected Func<string> _getClassFullName;

    /// <summary>
    /// NoInlining keeps this method as a separate stack frame, so any caller lookup based on stack
    /// depth sees the same layout on every call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Logger GetDefaultLogger()
    {
        // The delegate is fetched on the first call and reused afterwards.
        _getClassFullName ??= PlatformLogManager.Utils.GetClassFullNameDelegate();

        string classFullName = _getClassFullName();

        return _logFactory.GetLogger(classFullName);
    }

    public Logger GetDefaultLogger(string name) => _logFactory.GetLogger(name);

    protected static LogFactory CreateLogFactory(LogOptions options)
    {
        // Each target gets a rule from options.LogLevel up to Fatal, so Info writes Info, Warn,
        // Error and Fatal and drops Debug and Trace. options.LogRotate is dereferenced, so it must
        // be set. KeepFileOpen keeps the file handle open between writes.
        var loggingCfg = new LoggingConfiguration();

        // Step 1. Create target objects.
        var fileTarget = new FileTarget
        {
            Name = options.FileTargetName,

            FileName = options.FileName,

            Header = PlatformLogManager.Utils.GetHeader(),
            Footer = PlatformLogManager.Utils.GetFooter(),

            Layout = PlatformLogManager.Utils.GetDefaultLayout(),

            KeepFileOpen = true,

            #region Log Rotation

            ArchiveFileName = options.LogRotate.ArchiveFileName,
            ArchiveAboveSize = options.LogRotate.ArchiveAboveSize,
            ArchiveNumbering = options.LogRotate.ArchiveNumbering,
            ArchiveOldFileOnStartup = options.LogRotate.ArchiveOldFileOnStartup,
            ArchiveDateFormat = options.LogRotate.ArchiveDateFormat,
            MaxArchiveFiles = options.LogRotate.MaxArchiveFiles,
            EnableArchiveFileCompression = options.LogRotate.EnableArchiveFileCompression

            #endregion
        };

        // Step 2. Define rules.
        loggingCfg.AddRule(options.LogLevel, LogLevel.Fatal, fileTarget);

        // Optional step: console logging
        if (options.WriteToConsole)
        {
            // The console target reuses the file target's layout, so both outputs have the same
            // format.
            var consoleTarget = new ConsoleTarget
            {
                Name = options.ConsoleTargetName,
                Layout = fileTarget.Layout
            };

            loggingCfg.AddRule(options.LogLevel, LogLevel.Fatal, consoleTarget);
        }

        // Step 3. Create loggers
        var logFactory = new LogFactory
        {
            Configuration = loggingCfg
        };

        PlatformLogManager.Utils.SetupIndentedJsonConverter(logFactory);

        return logFactory;
    }
}
