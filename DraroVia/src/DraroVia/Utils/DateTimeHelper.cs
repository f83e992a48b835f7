using System;

namespace DraroVia.Utils
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Converts unix time (seconds since 1970-01-01 UTC) to a UTC <see cref="DateTime"/>.
        /// </summary>
        public static DateTime ParseUnixTimeSeconds(long unixTimeSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeSeconds).UtcDateTime;
        }

        /// <summary>
        /// Converts a <see cref="DateTime"/> (local time unless its Kind is Utc) to unix time in seconds.
        /// </summary>
        public static long ToUnixTimeSeconds(DateTime dateTime)
        {
            // Kind Unspecified counts as local here. Sub-second parts are dropped: 1.9 s after the
            // epoch gives 1.
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
