/*
 * Sampling granularities for performance data; the second group of names are aliases with the same
 * values as the first.
 */
namespace DraroVia
{
    namespace PerformanceManagement
    {
        public enum EDataSamplingRange
        {
            SamplingNone,
            SamplingMinute,
            SamplingHour,
            SamplingDay,
            SamplingMonth,
            /// <summary>
            /// Second comes after Month, so numeric order does not follow interval length.
            /// </summary>
            SamplingSecond,
            Instant = SamplingNone,
            Minute = SamplingMinute,
            Hour = SamplingHour,
            Day = SamplingDay,
            Month = SamplingMonth,
            Second = SamplingSecond
        };
    }
}
