/*
 * Carries log-file archiving settings, all as strings: archive file name, numbering, size
 * threshold, archiving on startup, date format and the archive count limit.
 */
using DraroVia.DTO;

namespace DraroVia.Common.DTO.Appliance
{
    public class DtoLogRotateConfig: DtoBase
    {
        public string ArchiveFileName { get; set; }

        public string ArchiveNumbering { get; set; }

        public string ArchiveAboveSize { get; set; }

        public string ArchiveOldFileOnStartup { get; set; }


        public string ArchiveDateFormat { get; set; }

        public string MaxArchiveFiles { get; set; }
    }
}
