/*
 * Reads and changes the Linux time zone and time synchronization by running timedatectl, and keeps
 * NTP servers in a systemd-timesyncd drop-in file. The read properties run the commands on every
 * access, and a failing command yields null through Timedatectl instead of an exception.
 * UpdateTimeZone sets the zone, switches NTP, then writes the server file and restarts the daemon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraroVia.Common.Appliance;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.Log;
using DraroVia.Utils;
using NLog;

namespace DraroVia.Core.Appliance.TimeZone
{
    /// <summary>
    /// Time zone and time synchronization settings of a Linux appliance (systemd's timedatectl).
    /// </summary>
    internal class TimeZoneConfigurationLinux : ITimeZoneConfiguration
    {
        private const string NtpConfigPath = "/etc/systemd/timesyncd.conf.d/platform-ntp.conf";
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// The zone falls back to TimeZoneInfo.Local.Id when the command fails; NTP mode is chosen
        /// only for the exact output yes; servers come from NTP= lines, e.g. NTP=ntp1 ntp2 gives
        /// ntp1 and ntp2, and are null without the file.
        /// </summary>
        public TimeZoneSettings TimeZoneSettings =>
            new TimeZoneSettings(Timedatectl("show", "-p", "Timezone", "--value") ?? TimeZoneInfo.Local.Id,
                Timedatectl("show", "-p", "NTP", "--value") == "yes" ? EDateTimeSynchronizationMode.NTP : EDateTimeSynchronizationMode.Manual,
                File.Exists(NtpConfigPath)
                    ? File.ReadAllLines(NtpConfigPath).Where(l => l.StartsWith("NTP=")).SelectMany(l => l.Substring(4).Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList()
                    : null);

        /// <summary>
        /// Each zone id maps to itself; a failed command gives an empty dictionary, and Distinct
        /// keeps ToDictionary from meeting a duplicate key.
        /// </summary>
        public Dictionary<string, string> AvailableTimeZoneIds =>
            (Timedatectl("list-timezones") ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct().ToDictionary(id => id);

        public void UpdateTimeZone(string timeZoneId, EDateTimeSynchronizationMode timeSyncMode, IEnumerable<string> ntpServers)
        {
            _logger.Info("Set time zone '{0}', synchronization '{1}'", timeZoneId, timeSyncMode);
            // An empty or null id leaves the current zone as it is.
            if (!string.IsNullOrEmpty(timeZoneId))
                ShellHelper.ExecuteCommand("timedatectl", "set-timezone", timeZoneId);

            var useNtp = timeSyncMode == EDateTimeSynchronizationMode.NTP;
            ShellHelper.ExecuteCommand("timedatectl", "set-ntp", useNtp ? "true" : "false");
            // The server file is written only for NTP mode with at least one server; in manual
            // mode or with no servers an existing file is kept.
            if (useNtp && ntpServers?.Any() == true)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(NtpConfigPath));
                File.WriteAllText(NtpConfigPath, "[Time]\nNTP=" + string.Join(" ", ntpServers) + "\n");
                // Restarted so the daemon reads the new server list.
                ShellHelper.ExecuteCommand("systemctl", "restart", "systemd-timesyncd");
            }
        }

        private string Timedatectl(params string[] args)
        {
            try
            {
                return ShellHelper.ExecuteCommand("timedatectl", args).Output?.Trim();
            }
            catch (Exception e)
            {
                _logger.Warn("timedatectl {0} failed: {1}", string.Join(" ", args), e.Message);
                return null;
            }
        }
    }
}
