/*
 * Describes the system time zone by id and how the clock is kept: from the host, from NTP servers,
 * or by manual setting.
 */
using DraroVia.DTO;
using System.Collections.Generic;

namespace DraroVia.Common.DTO.Appliance
{
    /// <summary>
    /// Режим синхронизации операционной системы.  Либо по времени с хост машины, либо с NTP сервером.
    /// </summary>
    public enum EDateTimeSynchronizationMode
    {
        HOST,
        NTP,
        Manual
    }

    public class DtoTimeZoneSettings : DtoBase
    {        
        public string TimeZoneId { get; set; }

        public EDateTimeSynchronizationMode DateTimeSynchronizationMode { get; set; }

        public IEnumerable<string> NtpServers { get; set; }

        /// <summary>
        /// Leaves TimeZoneId and NtpServers null, and the mode is HOST because it is the enum's
        /// first (zero) member.
        /// </summary>
        public DtoTimeZoneSettings()
        {

        }

        /// <summary>
        /// Stores the given sequence reference as is, so a deferred LINQ query passed here is
        /// evaluated again on each enumeration.
        /// </summary>
        public DtoTimeZoneSettings(string timeZoneId, EDateTimeSynchronizationMode timeSyncMode, IEnumerable<string> ntpServers)
        {
            this.TimeZoneId = timeZoneId;
            this.DateTimeSynchronizationMode = timeSyncMode;
            this.NtpServers = ntpServers;
        }

    }
}
