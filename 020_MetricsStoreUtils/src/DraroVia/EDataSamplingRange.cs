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
            SamplingSecond
        };
    }
}
