/*
 * Names the source files and directories to pack into a zipped log archive and its destination
 * path. It does not derive from DtoBase.
 */
using System.Collections.Generic;

namespace DraroVia.Common.DTO.Appliance
{
    public class DtoSaveZipLogsSettings
    {
        public string DestinationZipLogsPath { get; set; }

        public List<string> SourceFiles { get; set; }

        public List<string> SourceDirectories { get; set; }
    }
}
