/*
 * Collects disk details through smartctl. GetDiskInfo runs smartctl with JSON output and reads
 * scalar fields through GetValueOrDefault. It also parses the raw text lines that smartctl embeds
 * under smartctl.output for SMART flags, SATA version and WWN, derives the disk type from rotation
 * rate and device type, and computes remaining write endurance as 100 minus the reported
 * percentage used. GetRemainingRatedWriteEndurance gets the same figure by piping smartctl through
 * jq; it runs only on Linux and returns null on failure. Device names gain the /dev/ prefix when
 * missing and are single-quoted for the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Newtonsoft.Json.Linq;
using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Linux.IO;

namespace MetricsStore.Utils.IO
{
    public sealed class SmartctlTool
    {
        private static readonly ILogger s_logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Exit code that GetRemainingRatedWriteEnduranceFromBash matches to turn a jq failure into
        /// null instead of an exception.
        /// </summary>
        private const int JQGeneralError = 5;
        /// <summary>
        /// The "o" flag of --json adds smartctl's original text output as a string array under
        /// smartctl.output, which ParseRawPlaintextOutput and GetSmartInfo read.
        /// </summary>
        private const string GetDevSmartInfoCmd = "smartctl --all --json=o '{0}'";
        /// <summary>
        /// This filter searches every statistics page for the indicator, while GetDiskInfo looks
        /// only in the page named "Solid State Device Statistics"; both yield a percentage used.
        /// </summary>
        private const string GetSsdRemainWriteEnduranceCmd = "smartctl --xall --json '{0}' | jq  '.ata_device_statistics.pages[].table[] | select(.name==\"Percentage Used Endurance Indicator\") | .value'";
        private const string GetNvmeRemainWriteEnduranceCmd = "smartctl --xall --json '{0}' | jq  '.nvme_smart_health_information_log.percentage_used'";

        /// <summary>
        /// Gets device info.
        /// </summary>
        /// <exception cref="InvalidOperationException" />
        public static SmartDiskInfo GetDiskInfo(string devName)
        {
            s_logger.Debug("GetDiskInfo started [device: '{0}']", devName);

            if (string.IsNullOrEmpty(devName))
                throw new ArgumentException($"'{nameof(devName)}' cannot be null or empty.", nameof(devName));

            if (!devName.StartsWith("/dev/"))
                devName = $"/dev/{devName}";
           
            var res = new SmartDiskInfo();

            var diskInfo = GetRawDiskInfo(devName);

            // These flags come from the text output and are later forced to true for NVMe devices
            // that report a health log.
            var (isSmartAvailable, isSmartEnabled) = GetSmartInfo(diskInfo["smartctl"]?["output"]);

            res.IsSmartSupportAvailable = isSmartAvailable;
            res.IsSmartSupportEnabled = isSmartEnabled;

            var rawPlaintextOutput = ParseRawPlaintextOutput(diskInfo["smartctl"]?["output"]);
            
            if (rawPlaintextOutput.TryGetValue("SATA Version is", out var sataVers))
                res.SataVersion = sataVers;

            // Try to get World Wide Name (WWN) from plaintext output
            if (rawPlaintextOutput.TryGetValue("LU WWN Device Id", out var wwn) ||
                rawPlaintextOutput.TryGetValue("Logical Unit id", out wwn))
            {
                // Split with no separator splits on whitespace, so the id's groups are joined
                // without spaces before FixDiskId runs; for example "5 00 1b" becomes "5001b".
                res.Wwn = DiskHelper.FixDiskId(string.Concat(wwn.Split()));
            }

            // The JSON name wins; the normalized path is used only when device.name is missing or
            // not a scalar.
            res.Name = GetValueOrDefault<string>(diskInfo["device"], "name") ?? devName;

            res.Model = GetValueOrDefault<string>(diskInfo, "model_name");
            res.Serial = DiskHelper.FixDiskId(GetValueOrDefault<string>(diskInfo, "serial_number"));
            res.FirmwareVersion = GetValueOrDefault<string>(diskInfo, "firmware_version");

            res.Capacity = GetValueOrDefault<long>(diskInfo["user_capacity"], "bytes");

            res.LogicalBlockSize = GetValueOrDefault<int>(diskInfo, "logical_block_size");
            res.PhysicalBlockSize = GetValueOrDefault<int>(diskInfo, "physical_block_size");

            res.RotationRate = GetValueOrDefault<int>(diskInfo, "rotation_rate");
            // Any positive rotation rate means HDD; otherwise a device.type of "nvme" means NVMe,
            // and everything else, including a missing type, is treated as SSD.
            if (res.RotationRate > 0)
            {
                res.Type = SmartDiskType.HDD;
            }
            else
            {
                var type = GetValueOrDefault<string>(diskInfo["device"], "type");
                res.Type = type == "nvme" ? SmartDiskType.NVMe : SmartDiskType.SSD;
            }

            if (res.Type == SmartDiskType.NVMe)
            {
                var nvmeHealthInfo = diskInfo["nvme_smart_health_information_log"];
                var pcUsed = GetValueOrDefault<double?>(nvmeHealthInfo, "percentage_used");

                // Lifted arithmetic: a missing percentage_used keeps the result null, while 3
                // percent used gives 97.
                res.RemainingRatedWriteEndurance = 100 - pcUsed;

                // A present health log is taken as proof of SMART support and overrides the
                // text-based flags.
                if (nvmeHealthInfo != null)
                {
                    res.IsSmartSupportAvailable = true;
                    res.IsSmartSupportEnabled = true;
                }
            }
            else if (res.Type == SmartDiskType.SSD)
            {
                // Each step uses null propagation, so a missing page, table or entry ends in a
                // null endurance rather than an exception.
                var devStats = diskInfo["ata_device_statistics"]?["pages"];
                var ssdStatsInfo = devStats?.FirstOrDefault(i => GetValueOrDefault<string>(i, "name") == "Solid State Device Statistics");
                var peuIndicatorTableInfo = ssdStatsInfo?["table"]?.FirstOrDefault(i => GetValueOrDefault<string>(i, "name") == "Percentage Used Endurance Indicator");
                var pcUsed = GetValueOrDefault<double?>(peuIndicatorTableInfo, "value");

                res.RemainingRatedWriteEndurance = 100 - pcUsed;
            }
			
            s_logger.Debug("GetDiskInfo finished [disk: '{@0}']", res);

            return res;
        }

        /// <summary>
        /// Gets remaining rated write endurance value. If value could not be retrieved for some reason then returns <see langword="null"/>.
        /// </summary>
        /// <exception cref="ArgumentException" />
        public static double? GetRemainingRatedWriteEndurance(string deviceName, bool isNvme = false)
        {
            s_logger.Debug("GetRemainingRatedWriteEndurance started [device: '{0}', isNvme: '{1}']", deviceName, isNvme);

            if (string.IsNullOrEmpty(deviceName))
                throw new ArgumentException($"'{nameof(deviceName)}' cannot be null or empty.", nameof(deviceName));

            // Normalized the same way as in GetDiskInfo; the empty-name check above runs outside
            // the try, so its exception reaches the caller.
            if (!deviceName.StartsWith("/dev/"))
                deviceName = $"/dev/{deviceName}";

            if (!RuntimeInfo.IsLinux) // This won't work on anything but Linux 
            {
                s_logger.Warn("GetRemainingRatedWriteEndurance on the current platform is not supported [Platform: '{0}']", Environment.OSVersion);

                return null;
            }

            // Every failure inside, including shell errors that
            // GetRemainingRatedWriteEnduranceFromBash lets through, is logged and reported as
            // null.
            try
            {
                var cmd = string.Format(isNvme ? GetNvmeRemainWriteEnduranceCmd : GetSsdRemainWriteEnduranceCmd, EscapeSingleQuoted(deviceName));

                var res = GetRemainingRatedWriteEnduranceFromBash(cmd);
                
                s_logger.Debug("GetRemainingRatedWriteEndurance finished [value: '{0}']", res);

                return res;
            }
            catch (Exception ex)
            {
                s_logger.ErrorMethodFailed(ex, nameof(GetRemainingRatedWriteEndurance));

                return null;
            }
        }
        
        /// <summary>
        /// Runs the smartctl JSON command and parses its output into a JToken; a failure to run the
        /// command and a failure to parse its output both surface as InvalidOperationException
        /// carrying the original exception.
        /// </summary>
        private static JToken GetRawDiskInfo(string deviceName)
        {
            var cmd = string.Format(GetDevSmartInfoCmd, EscapeSingleQuoted(deviceName));

            string output;
            try
            {
                s_logger.Debug("Execute bash command started [device: '{0}', cmd: '{1}']", deviceName, cmd);

                output = ShellHelper.ExecuteBashCommand(cmd, null, false).Output;

                s_logger.Debug("Execute bash command finished [output: '{0}']", output);
            }
            catch (Exception ex)
            {
                s_logger.Error("Execute bash command failed [device: '{0}', cmd: '{1}']", deviceName, cmd);

                throw new InvalidOperationException(
                    $"Failed to execute command '{cmd}'. Make sure the specified tool is installed or the device '{deviceName}' exists.", ex);
            }

            try
            {
                s_logger.Debug("Deserialize output to JSON started");

                var res = JToken.Parse(output);

                s_logger.Debug("Deserialize output to JSON finished");

                return res;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Deserialize output to JSON failed");

                throw new InvalidOperationException($"Failed to deserialize output from command '{cmd}' to JSON. Make sure the command output is in valid JSON format.", ex);
            }
        }

        /// <summary>
        /// Closes the quote, adds an escaped quote and reopens the quote, so a'b becomes a'\''b and
        /// stays one shell word inside the single quotes of the command templates.
        /// </summary>
        private static string EscapeSingleQuoted(string value) => value.Replace("'", "'\\''");

        /// <summary>
        /// Reads the lines after the information-section marker up to the first empty line or the
        /// end of the array, splitting each at its first colon; lines without a colon are skipped,
        /// and a repeated key keeps its last value. Without the marker the result is empty. For
        /// example, "SATA Version is:  SATA 3.3" gives the key "SATA Version is" and the value
        /// "SATA 3.3".
        /// </summary>
        private static Dictionary<string, string> ParseRawPlaintextOutput(JToken outputArr)
        {
            var res = new Dictionary<string, string>();

            // It should be an array
            if (outputArr == null || outputArr.Type != JTokenType.Array)
                return res;

            var current = outputArr.FirstOrDefault(i => i.Type == JTokenType.String && i.Value<string>() == "=== START OF INFORMATION SECTION ===")?.Next;
            while (current != null)
            {
                var str = current.Value<string>();
                if (string.IsNullOrEmpty(str))
                    break;

                var dataParts = str.Split(':', 2);
                if (dataParts.Length == 2)
                    res[dataParts[0].Trim()] = dataParts[1].Trim();

                current = current.Next;
            }

            return res;
        }

        /// <summary>
        /// Takes the first two lines starting with "SMART support is". The line mentioning "SMART
        /// capability" sets availability when it contains "Available", and the other line sets
        /// enablement when it contains "Enabled". For example, "SMART support is: Available -
        /// device has SMART capability." and "SMART support is: Enabled" give (true, true); a
        /// missing line leaves its flag false.
        /// </summary>
        private static (bool isSmartAvailable, bool isSmartEnabled) GetSmartInfo(JToken outputArr)
        {
            // It should be an array
            if (outputArr == null || outputArr.Type != JTokenType.Array)
                return (false, false);

            // Assumption: output is not localized
            var smartCapabilities = outputArr
                                       .Select(i => i.Value<string>())
                                       .Where(i => i != null && i.StartsWith("SMART support is"))
                                       .Take(2)
                                       .ToList();

            // '...SMART capability...'
            var smartAvailable = smartCapabilities.FirstOrDefault(i => i.Contains("SMART capability"));
            // Should be 'Enabled'
            var smartStatus = smartCapabilities.FirstOrDefault(i => i != smartAvailable);

            var isSmartAvailable = smartAvailable?.Contains("Available") ?? false;
            var isSmartEnabled = smartStatus?.Contains("Enabled") ?? false;

            return (isSmartAvailable, isSmartEnabled);
        }

        /// <summary>
        /// Returns default(T), which is null for string and double? and 0 for int and long, when
        /// the token or key is absent or the value is not a number, string or boolean, so objects,
        /// arrays and JSON nulls never reach the conversion.
        /// </summary>
        private static T GetValueOrDefault<T>(JToken token, string key)
        {
            var prop = token?[key];

            return IsValidPropertyTokenType(prop) ? prop.Value<T>() : default;
        }

        private static bool IsValidPropertyTokenType(JToken token)
        {
            if (token == null)
                return false;

            switch (token.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.String:
                case JTokenType.Boolean:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts jq's percentage used into the remaining figure; for example, output "4" gives
        /// 96. Output that does not parse as a number logs a warning and gives null. Shell errors
        /// with other exit codes propagate to the caller.
        /// </summary>
        private static double? GetRemainingRatedWriteEnduranceFromBash(string command)
        {
            try
            {
                s_logger.Debug("Execute bash command started [command: '{0}']", command);

                var output = ShellHelper.ExecuteBashCommand(command).Output;

                s_logger.Debug("Execute bash command finished [output: '{0}']", output);

                if (double.TryParse(output, out var res))
                    return 100 - res;

                s_logger.Warn("Failed to parse bash output to type double [output: '{0}']", output);

                return null;
            }
            catch (ShellCommandException ex) when (ex.Command.ExitCode == JQGeneralError)
            {
                // This error is returned by jq in case no data was found
                s_logger.Trace(ex, "Execute bash command failed. No remaining rated write endurance was found");

                return null;
            }
        }
    }
}
