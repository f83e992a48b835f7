/*
 * Carries a single URL string for saved zipped logs on a DtoBase-derived object.
 */
using DraroVia.DTO;

namespace DraroVia.Common.DTO.Appliance
{
    public class DtoSaveZipLogs : DtoBase
    {
        public string LogsURL { get; set; }
    }
}
