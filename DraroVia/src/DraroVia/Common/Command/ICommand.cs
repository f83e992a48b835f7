/*
 * A named command that carries a DtoBase payload and the parameters it was issued with.
 */
using DraroVia.Common.DTO;
using DraroVia.DTO;

namespace DraroVia.Common.Command
{
    public interface ICommand
    {
        string Name { get; }
        DtoBase Data { get; }

        ICommandParameters Parameters { get;  }
    }
}
