using DraroVia.Common.DTO;

namespace DraroVia.Common.Command;

public static partial class CommandHelper
{
    /// <summary>
    /// Validates the response and returns the value of its operation result (or the result itself when it is not an operation result).
    /// </summary>
    public static T GetOperationResultValue<T>(this CommandResponse response) where T : class
    {
        response.ValidateOperationResultValue();
        var result = response.GetResult();
        // Failures have already thrown above. Returns null when the value, or the bare result, is
        // not a T.
        return result is DtoOperationResult operationResult ? operationResult.Value as T : result as T;
    }
}
