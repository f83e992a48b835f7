/*
 * Reports a command's progress as an unsigned percentage plus the name of the current step;
 * nothing here caps the percentage at 100.
 */
namespace DraroVia.Common.DTO
{
    public class DtoCommandProgress : DraroVia.DTO.DtoBase
    {
        public uint PercentComplete { get; set; }
        
        public string CurrentOperation { get; set; }
    }
}
