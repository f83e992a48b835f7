/*
 * Pairs an integer log level with an archiving configuration, and lists log levels from Trace
 * through Off in DtoLogLevel.
 */
using System;
using DraroVia.DTO;

namespace DraroVia.Common.DTO.Appliance
{
    public enum DtoLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off
    }

    public class DtoLogSettings : DtoBase
    {
        /// <summary>
        /// Declared as a plain Int32 rather than DtoLogLevel, so any integer is accepted.
        /// </summary>
        public Int32 LogLevel { get; set; }

        public DtoLogRotateConfig LogRotateConfig { get; set; }

    }
}
