/*
 * Runs lshw for the storage and disk classes with JSON output, trims the output and deserializes
 * it as a list of storage entries, which LshwInfo then filters to those holding disks. The command
 * runs through the bash helper with a five-second default timeout that callers may override.
 */
using Newtonsoft.Json;
using DraroVia.Common.Log;
using DraroVia.Utils;
using System;
using System.Collections.Generic;
using NLog;

namespace MetricsStore.Utils.IO
{
    public sealed class LshwTool
    {
        public static readonly TimeSpan DefaultBashCmdTimeout = TimeSpan.FromSeconds(5);

        private static readonly ILogger s_logger = PlatformLogManager.GetDefaultLogger();

        private const string GetDiskDescCmd = "lshw -json -c storage -c disk";

        /// <summary>
        /// Gets disk info by using the 'lshw' tool.
        /// </summary>
        /// <exception cref="InvalidOperationException" />
        public static LshwInfo GetStorageInfo(TimeSpan? bashCmdTimeout = null)
        {
            var cmdTimeout = bashCmdTimeout ?? DefaultBashCmdTimeout;

            s_logger.Info("GetStorageInfo started [bashCmdTimeout: '{0}']", cmdTimeout);

            s_logger.Debug("Executing bash command started [cmd: '{0}', timeout: '{1}']", GetDiskDescCmd, cmdTimeout);

            var outp = ShellHelper.ExecuteBashCommand(GetDiskDescCmd, cmdTimeout).Output.Trim();

            s_logger.Debug("Executing bash command finished [output: '{0}']", outp);

            s_logger.Debug("Deserializing command output to JSON started");

            // A null deserialization result, as from output that is the JSON literal null, becomes
            // an empty list, so both the log call and LshwInfo get a collection.
            var storages = JsonConvert.DeserializeObject<List<LshwStorageInfo>>(outp)
                           ?? new List<LshwStorageInfo>();

            s_logger.Debug("Deserializing command output to JSON finished [{@0}]", storages);

            var res = new LshwInfo(storages);

            s_logger.Info("GetStorageInfo finished [{@0}]", res);

            return res;
        }
    }
}
