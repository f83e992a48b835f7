/*
 * Reports and sets the Windows time zone through TimeZoneInfo and tzutil; synchronization mode and
 * NTP servers are neither read nor applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.Appliance;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Utils;

namespace DraroVia.Core.Appliance.TimeZone
{
    /// <summary>
    /// Time zone settings of a Windows host (tzutil).
    /// </summary>
    internal class TimeZoneConfigurationWin : ITimeZoneConfiguration
    {
        public TimeZoneSettings TimeZoneSettings =>
            new TimeZoneSettings(TimeZoneInfo.Local.Id, EDateTimeSynchronizationMode.Manual, null);

        /// <summary>
        /// Keyed by display name; when two zones share a display name the first one's id is kept,
        /// so ToDictionary never sees a duplicate key.
        /// </summary>
        public Dictionary<string, string> AvailableTimeZoneIds =>
            TimeZoneInfo.GetSystemTimeZones().GroupBy(tz => tz.DisplayName).ToDictionary(g => g.Key, g => g.First().Id);

        public void UpdateTimeZone(string timeZoneId, EDateTimeSynchronizationMode timeSyncMode, IEnumerable<string> ntpServers)
        {
            ShellHelper.ExecuteCommand("tzutil", "/s", timeZoneId);
        }
    }
}
