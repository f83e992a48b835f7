/*
 * Contract for reading current time zone settings, listing selectable time zone ids in a
 * dictionary, and applying a zone, sync mode and NTP servers in one call.
 */
using DraroVia.Common.Appliance;
using DraroVia.Common.Log;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Utils;
using System;
using System.Collections.Generic;

namespace DraroVia.Core.Appliance.TimeZone
{
    internal interface ITimeZoneConfiguration
    {
        TimeZoneSettings TimeZoneSettings { get; }
        Dictionary<string, string> AvailableTimeZoneIds { get; }

        void UpdateTimeZone(string timeZoneId, EDateTimeSynchronizationMode timeSyncMode, IEnumerable<string> ntpServers);
    }
}
