/*
 * Immutable time zone and clock-synchronization settings that round-trip through
 * DtoTimeZoneSettings. The first constructor gives UTC with manual synchronization. The first two
 * constructors replace a null server list with an empty one. The DTO constructor takes NtpServers
 * as it is, so NtpServers can be null only when built from a DTO.
 */
using DraroVia.Common.DTO.Appliance;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DraroVia.Common.Appliance
{
    public class TimeZoneSettings
    {
        public const string DefTimeZoneId = "UTC";
        public readonly string TimeZoneId;
        public readonly EDateTimeSynchronizationMode DateTimeSynchronizationMode;
        /// <summary>
        /// Holds the caller's sequence by reference; it is not copied.
        /// </summary>
        public readonly IEnumerable<string> NtpServers;

        public TimeZoneSettings(IEnumerable<string> ntpServers = null)
        {
            TimeZoneId = DefTimeZoneId;
            DateTimeSynchronizationMode = EDateTimeSynchronizationMode.Manual;
            NtpServers = ntpServers ?? new List<string>();
        }

        public TimeZoneSettings(string timeZoneId, EDateTimeSynchronizationMode timeSyncMode, IEnumerable<string> ntpServers)
        {
            TimeZoneId = timeZoneId;
            DateTimeSynchronizationMode = timeSyncMode;
            NtpServers = ntpServers ?? new List<string>();
        }

        public TimeZoneSettings(DtoTimeZoneSettings dtoSettings)
        {
            TimeZoneId = dtoSettings.TimeZoneId;
            DateTimeSynchronizationMode = dtoSettings.DateTimeSynchronizationMode;
            NtpServers = dtoSettings.NtpServers;
        }

        public DtoTimeZoneSettings GetDtoObject()
        {
            return new DtoTimeZoneSettings(TimeZoneId, DateTimeSynchronizationMode, NtpServers);
        }
    }
}
