/*
 * Holds client settings for a metrics store: IP address, port, namespace and set, plus separate
 * write and read timeout settings of the same shape.
 */
using DraroVia.DTO;

namespace MiveRel.MetricsStore.Performance.Client.DTO
{
    public class DtoPerformanceClientSettings : DtoBase
    {
        /// <summary>
        /// Both timeout objects are created up front, so callers can set their values without first
        /// checking for null.
        /// </summary>
        public DtoPerformanceClientSettings()
        {
            WriteTimeoutSettings = new DtoWriteTimeoutSettings();
            ReadTimeoutSettings = new DtoReadTimeoutSettings();
        }

        public string Ip { get; set; }
        public int Port { get; set; }
        public string NameSpace { get; set; }
        public string Set { get; set; }
        public DtoWriteTimeoutSettings WriteTimeoutSettings { get; set; }
        public DtoReadTimeoutSettings ReadTimeoutSettings { get; set; }
    }

    public class DtoWriteTimeoutSettings : DtoTimeoutSettings
    {
    }
    public class DtoReadTimeoutSettings : DtoTimeoutSettings
    {
    }

    public class DtoTimeoutSettings : DtoBase
    {
        public int RecordTtl { get; set; }
        public bool SendKey { get; set; }
        /// <summary>
        /// The socket timeout defaults to 30000 ms. The total timeout, retries and sleep between
        /// retries default to zero.
        /// </summary>
        public int SocketTimeoutMs { get; set; } = 30000;
        public int TotalTimeoutMs { get; set; } = 0;
        public int MaxRetries { get; set; } = 0;
        public int SleepBetweenRetriesMs { get; set; } = 0;
    }
}
