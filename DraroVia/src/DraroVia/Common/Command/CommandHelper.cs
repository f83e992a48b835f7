/*
 * Extension methods that read typed values from a CommandResponse and turn failed responses into
 * CommandExecutionException.
 */
using System.Collections.Generic;
using DraroVia.Common.DTO;
using DraroVia.DTO;

namespace DraroVia.Common.Command;

public static partial class CommandHelper
{
    public static IEnumerable<DtoBase> GetOperationResultList(this CommandResponse response)
    {
        // Reads the operation result value as a DtoList and returns its items typed as DtoBase.
        var list = response.GetOperationResultValue<DtoList>();
        return list.GetItems<DtoBase>();
    }

    public static IEnumerable<DtoContainer> GetOperationResultContainersList(this CommandResponse response)
    {
        var list = response.GetOperationResultValue<DtoList>();
        return list.GetItems<DtoContainer>();
    }

    public static DtoContainer GetOperationResultContainer(this CommandResponse response)
    {
        return response.GetOperationResultValue<DtoContainer>();
    }

    public static void ValidateOperationResult(this CommandResponse response)
    {
        if (response.IsFailed())
        {
            throw new CommandExecutionException("Command execution failed (Error:'" + response.ErrorMessage + "')");
        }
    }

    /// <summary>
    /// Validation runs in two steps: a failed response throws first; otherwise a DtoOperationResult
    /// that reports no success throws with its status code and detailed message. A null or missing
    /// result passes.
    /// </summary>
    public static void ValidateOperationResultValue(this CommandResponse response)
    {
        response.ValidateOperationResult();
        var commandResult = response.GetResult<DtoOperationResult>();

        if (commandResult != null && !commandResult.IsSuccess())
        {
            throw new CommandExecutionException(response.GetResult<DtoOperationResult>());
        }
    }
}
