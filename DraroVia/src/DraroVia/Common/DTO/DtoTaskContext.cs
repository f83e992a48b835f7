/*
 * Declares a DtoBase subtype that adds no members of its own.
 */
using DraroVia.DTO;

namespace DraroVia.Common.DTO
{
    public class DtoTaskContext : DtoBase
    {                                                
    }
}
