/*
 * Keeps each NLog file target's log file present on disk. SetWatcherForTarget resolves the
 * target's file name and creates the directory and an empty file if either is missing. It then
 * registers one FileSystemWatcher per target in a shared dictionary. When the watched file is
 * deleted or renamed, the handler creates an empty file again at the original path. Calling
 * SetWatcherForTarget again for the same target re-points its existing watcher, which is how a
 * changed file name is followed.
 */
using NLog;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DraroVia.Common.Log.Internal
{
    internal class FileTargetWatcherManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger("PlatformLogManager");
        /// <summary>
        /// Keyed by target instance; every access shown here is under a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<FileTarget, FileSystemWatcher> _logFileWatchers = new Dictionary<FileTarget, FileSystemWatcher>();

        internal static void SetWatcherForTarget(FileTarget target)
        {
            string logFilename = GetEvaluatedFilename(target);

            string logDirectory = Path.GetDirectoryName(logFilename);
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }

            // If file does not exist create it at once.
            if (!File.Exists(logFilename))
            {
                File.Create(logFilename).Close();
            }

            lock (_logFileWatchers)
            {
                if (_logFileWatchers.ContainsKey(target))
                {
                    // Modify an existing watcher.
                    _logFileWatchers[target].Path = logDirectory;
                    _logFileWatchers[target].Filter = Path.GetFileName(logFilename);
                }
                else
                {
                    // Another target resolving to the same path only produces a warning; a second
                    // watcher is still created.
                    if (_logFileWatchers.Keys.Any(key => logFilename.Equals(GetEvaluatedFilename(key))))
                    {
                        _logger.Warn("Watcher with the same filename already exists! logFilename: [" + logFilename + "]");
                    }

                    // Create a new watcher.
                    var watcher = new FileSystemWatcher(logDirectory, Path.GetFileName(logFilename))
                    {
                        NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
                        EnableRaisingEvents = true
                    };

                    // Only renames and deletions are handled, matching the NotifyFilter of file
                    // and directory name changes.
                    watcher.Renamed += LogFileWatcher_Changed;
                    watcher.Deleted += LogFileWatcher_Changed;

                    _logFileWatchers.Add(target, watcher);
                }
            }
        }

        private static string GetEvaluatedFilename(FileTarget target)
        {
            // The cast requires FileName to be a SimpleLayout; a non-fixed layout is rendered
            // without any log event.
            var fileName = (SimpleLayout)target.FileName;
            if (fileName.IsFixedText)
            {
                return fileName.FixedText;
            }

            return SimpleLayout.Evaluate(fileName.OriginalText);
        }

        private static void LogFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if ((e.ChangeType & (WatcherChangeTypes.Deleted | WatcherChangeTypes.Renamed)) != 0)
            {
                // For a rename the old path is recreated, since that is the name the target writes
                // to and the one the watcher filters on.
                string logFilePath = e is RenamedEventArgs renamed ? renamed.OldFullPath : e.FullPath;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                    FileStream fs = File.Create(logFilePath);
                    fs.Close();

                    _logger.Warn("Log file at logFilePath was re-created. [logFilePath: '{0}']", logFilePath);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to re-create log file!");
                }
            }
        }
    }
}
