/*
 * Reports a service host's integer log level together with its version and build strings.
 */
using DraroVia.DTO;
using System;

namespace DraroVia.Common.DTO.Appliance
{
    public class DtoServiceHostSettings : DtoBase
    {
        public Int32 LogLevel { get; set; }

        public string Version { get; set; }

        public string Build { get; set; }

    }
}
