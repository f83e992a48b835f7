/*
 * Formats a TimeSpan as a short readable string, choosing milliseconds, seconds, or
 * day/hour/minute/second parts by its size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DraroVia.Utils
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Short readable form, e.g. "1d 2h 5m 3s", "2.5s", "150ms".
        /// </summary>
        public static string ToPrettyString(this TimeSpan span)
        {
            // The sign is read before Duration() makes the span positive, so negative spans print
            // with a leading minus.
            var sign = span < TimeSpan.Zero ? "-" : string.Empty;
            span = span.Duration();
            if (span.TotalSeconds < 1)
            {
                return sign + span.TotalMilliseconds.ToString("0.###", CultureInfo.InvariantCulture) + "ms";
            }

            if (span.TotalMinutes < 1)
            {
                return sign + span.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture) + "s";
            }

            // Zero parts are skipped and milliseconds are dropped, e.g. 1 h 0 m 5.4 s gives "1h
            // 5s".
            var parts = new List<string>();
            if (span.Days > 0) parts.Add(span.Days + "d");
            if (span.Hours > 0) parts.Add(span.Hours + "h");
            if (span.Minutes > 0) parts.Add(span.Minutes + "m");
            if (span.Seconds > 0) parts.Add(span.Seconds + "s");

            return sign + string.Join(" ", parts);
        }
    }
}
