/*
 * Packs chosen log files and directories into one zip for download, reporting progress through an
 * optional command context. ZipAndSaveLogs clears earlier download directories under the
 * destination and creates a new one with a generated name. On Linux it adds a dmesg dump through a
 * temp subfolder. The archive is named after the host and local time, and the method returns its
 * directory-plus-archive relative path. On any failure it reports the last fixed step, deletes all
 * download directories under the destination and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using NLog;
using DraroVia.Common.Appliance;
using DraroVia.Common.Command;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Common.Services;
using DraroVia.Core.Command;
using DraroVia.Utils;
using DraroVia.Utils.Linux;


namespace DraroVia.Core.ApplianceSettings
{
    internal partial class LogServiceManager : Singleton<LogServiceManager>, ILogServiceExtension
    {
        public const string ConfigZipFileNamePrefix = "config";
        public const string LogsZipFileNamePrefix = "logs";
        /// <summary>
        /// Scratch subfolder inside the download directory holding generated files, such as the
        /// dmesg dump, until the archive is built.
        /// </summary>
        public const string TempFolderName = "temp";

        /// <summary>
        /// Every download directory name starts with this prefix, and
        /// DeleteExistingDownloadDirectory removes any child directory whose name starts with it.
        /// </summary>
        public const string DownloadDestinationDirNamePrefix = "dwnld";

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Zip all archives from source directories into one archive
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="context"></param>
        /// <returns>Link for download zip archives</returns>
        public DtoSaveZipLogs ZipAndSaveLogs(DtoSaveZipLogsSettings settings, ICommandExecutionContext context = null)
        {
            // Declared outside the try so the catch block can log the archive name, report the
            // last step and remove the temp folder.
            var destinationDirPath = string.Empty;
            var tempDestinationDirPath = string.Empty;
            var archiveFileName = string.Empty;
            uint currentPercents = 0;

            var cmdContext = CreateCommandContext(context);
            
            
            try
            {
                var sourceDirectories = new List<string>();
                var sourceFiles = new List<string>();
                var tempDownloadDirName = GetDownloadDirName();

                currentPercents = 1;
                cmdContext?.Report(ProgressReport.ProgressStatePreparing, currentPercents);
                
                archiveFileName = GetArchiveFileName(LogsZipFileNamePrefix);
                _logger.Info("Start archiving log files");
                
                // Backslashes become forward slashes so the paths use one separator; the temp
                // folder sits inside the new download directory.
                destinationDirPath = Path.Combine(settings.DestinationZipLogsPath, tempDownloadDirName).Replace('\\', '/'); ;
                tempDestinationDirPath = Path.Combine(destinationDirPath, TempFolderName).Replace('\\', '/'); ;
                
                // Runs before the new directory is created, so only the newest download directory
                // with the prefix survives a completed run.
                DeleteExistingDownloadDirectory(settings.DestinationZipLogsPath);

                _logger.Info("Create directory " + destinationDirPath);
                Directory.CreateDirectory(destinationDirPath);

                sourceFiles.AddRange(settings.SourceFiles);
                sourceDirectories.AddRange(settings.SourceDirectories);

                if (_logger.IsDebugEnabled)
                {
                    sourceFiles.ForEach(i => _logger.Debug("File " + i + " will be archived."));
                    sourceDirectories.ForEach(i => _logger.Debug("Directory " + i + " will be archived."));
                    _logger.Debug("Create temp directory " + tempDestinationDirPath);
                }

                Directory.CreateDirectory(tempDestinationDirPath);
                if (OSInfo.IsLinux)
                {
                    // dump kernel ring buffer
                    var dmesgFilePath = Path.Combine(tempDestinationDirPath, "dmesg.txt");
                    // dmesg -H prints the kernel ring buffer in human-readable form. Its output
                    // lands in the temp folder, which is archived as a directory; elsewhere that
                    // folder stays empty and is not archived.
                    DraroVia.Utils.ShellHelper
                        .ExecuteCommand("dmesg -H").WriteOutputToFile(dmesgFilePath, encoding: null);
                    sourceDirectories.Add(tempDestinationDirPath);
                }

                var fullFileName = destinationDirPath + "/" + archiveFileName;

                currentPercents = 2;
                cmdContext?.Report(ProgressReport.ProgressStateExecuting, currentPercents);
                _logger.Debug("Create zip archive " + archiveFileName);

                currentPercents = 3;
                
                cmdContext?.Report(ProgressReport.ProgressStateArchiving, currentPercents);

                // The callback is set only when a context exists. It turns the zip fraction p into
                // a percentage minus the current step and reports only rises of at least one
                // point. With step 3 and lastPercent 3, p = 0.5 gives 50 − 3 = 47 and reports 47.
                // p = 0.02 gives −1, so Max keeps 3 and nothing is reported. p = 1 ends at 97
                // before the 99 step.
                Action<double> zipProgress = null;
                uint lastPercent = currentPercents;
                if (cmdContext != null)
                {
                    zipProgress = (double p) =>
                    {
                        int calcPercents = Convert.ToInt32(p * 100);
                        uint newPercent = (uint)Math.Max(calcPercents - currentPercents, lastPercent);
                        if ((newPercent - lastPercent) >= 1)
                        {
                            lastPercent = newPercent;
                            cmdContext.Report(null, newPercent);
                        }
                    };
                }

                ZipHelper.CreateFromDirectories(sourceDirectories, sourceFiles, fullFileName, zipProgress);

                currentPercents = 99;
                
                cmdContext?.Report(ProgressReport.ProgressStateFinalizing, currentPercents);
                // Not a full URL: Path.Combine joins the directory name and archive name, e.g.
                // 'dwnld<name>/logs_<host>_<time>.zip' on Linux.
                var downloadLink = BuildUrlToFile(archiveFileName, tempDownloadDirName);
                
                _logger.Info("URL to logs: " + downloadLink);
                _logger.Info("Creation archive '" + archiveFileName + "' was success");

                currentPercents = 100;
                cmdContext?.Report(ProgressReport.ProgressStateFinished, currentPercents);
                
                // Removed only once the zip holds its contents; the archive itself stays in the
                // download directory.
                if(Directory.Exists(tempDestinationDirPath))
                {
                    _logger.Debug("Delete temp directory " + tempDestinationDirPath);
                    Directory.Delete(tempDestinationDirPath, true);
                }
                _logger.Info("End archiving log files");

                return new DtoSaveZipLogs()
                {
                    LogsURL = downloadLink
                };
            }
            catch (Exception ex)
            {
                // currentPercents holds the last fixed step, so an error while zipping reports 3,
                // not the callback's last value.
                _logger.Error("Creation archive '" + archiveFileName + "' was failed. Error: " + ex.Message);
                if (cmdContext != null)
                {
                    cmdContext.Report(ProgressReport.ProgressStateFailed, currentPercents);
                }
                
                _logger.Info("Deleting all data which was generated on this failed log-packing operation...");
                // Deletes every prefixed directory under the destination, including the one this
                // call made and the temp folder inside it; the Exists check below therefore avoids
                // a second delete.
                DeleteExistingDownloadDirectory(Path.Combine(settings.DestinationZipLogsPath));
                if (Directory.Exists(tempDestinationDirPath))
                {
                    Directory.Delete(tempDestinationDirPath, true);
                }

                throw;
            }
        }

        /// <summary>
        /// A null context yields null, and every Report call above skips it through the
        /// null-conditional operator or an explicit check.
        /// </summary>
        private ICommandContext CreateCommandContext(ICommandExecutionContext context)
        {
            if (context == null)
            {
                return null;
            }
            
            return new CommandContext(context.CancelToken, context.TaskProgress, context.Metadata);
        }

        /// <summary>
        /// Generate download directory name in the following order:
        /// 1) Generate new Guid
        /// 2) Encrypt guid by random string and '<see cref="DownloadDestinationDirNamePrefix"/>'
        /// as IV, return '<see cref="DownloadDestinationDirNamePrefix"/>' + encrypted string
        /// </summary>
        /// <returns>Generated unpredictable download directory name</returns>
        private string GetDownloadDirName()
        {
            // The key is a new random string that is not kept. Any '/' in the result becomes '1'
            // so the name stays a single path segment.
            return DownloadDestinationDirNamePrefix 
                + CryptoHelper.EncryptString(
                    Guid.NewGuid().ToString(), 
                    CryptoHelper.RandomString(16), 
                    DownloadDestinationDirNamePrefix
                ).Replace('/', '1');
        }
    
        /// <summary>
        /// Looks only at direct children, comparing each last path segment after separator
        /// normalization with the prefix; other directories are kept, and a missing dirPath does
        /// nothing.
        /// </summary>
        private void DeleteExistingDownloadDirectory(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                var dirs = Directory.EnumerateDirectories(dirPath).ToList();

                foreach (var dir in dirs)
                {
                    if (dir.Replace("\\", "/").Split('/').Last().StartsWith(DownloadDestinationDirNamePrefix))
                    {
                        _logger.Debug("Deleting existing directory " + dir.Replace("\\", "/"));
                        Directory.Delete(dir.Replace("\\", "/"), true);
                    }
                }
            }
        }

        private string BuildUrlToFile(string archiveName, string tempDownloadDirectoryName)
        {
            return Path.Combine(tempDownloadDirectoryName, archiveName);
        }

        /// <summary>
        /// The host part falls back in turn: the configured host name, then the machine's DNS host
        /// name, then the first address from NetHelper, each checked with Uri.CheckHostName. The
        /// local time uses the invariant culture, giving names like
        /// 'logs_&lt;host&gt;_dd_MM_yyyy_HH_mm_ss.zip'.
        /// </summary>
        private string GetArchiveFileName(string prefix)
        {
            var networkService = Singleton<PlatformService>.Instance.Services.GetService<IPlatformApplianceManagementService>();

            var formattedDate = DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss", CultureInfo.InvariantCulture);
            
            var hostName = networkService.CurrentNetworkSettings?.HostName;
            if (Uri.CheckHostName(hostName) == UriHostNameType.Unknown)
            {
                hostName = Dns.GetHostName();
                if (Uri.CheckHostName(hostName) == UriHostNameType.Unknown)
                {
                    hostName = NetHelper.GetIPAddresses().FirstOrDefault();
                }
            }

            var fileName = $"{prefix}_{hostName}_{formattedDate}.zip";

            return fileName;
        }

    }
}
