using System;

namespace MetricsStore.Utils;

public static class TimeHelper
{
    /// <summary>
    /// Get current time in Unix format.
    /// </summary>
    public static long GetCurrUnixTimeInSeconds()
    {
        // Whole seconds, truncated. It is based on UTC, so the local time zone has no effect.
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static long GetCurrUnixTimeInMilliseconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
