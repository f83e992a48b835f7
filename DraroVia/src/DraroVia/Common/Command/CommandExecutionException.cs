/*
 * Carries a failed operation's status code and detailed message alongside the exception text.
 */
using DraroVia.Common.DTO;

namespace DraroVia.Common.Command;

public class CommandExecutionException : PlatformException
{
    private string? _detailedMessage;
    private int _statusCode = (int)OperationStatusCode.GeneralError;
    
    public CommandExecutionException(string message)
        : base(message)
    {
    }

    public CommandExecutionException(DtoOperationResult? commandResult)
        : base(commandResult?.Message)
    {
        // A null result gives status 0, while the string-only constructor keeps the GeneralError
        // default.
        _statusCode = commandResult?.StatusCode ?? 0;
        _detailedMessage = commandResult?.DetailedMessage;
    }
    
    public string? DetailedMessage => _detailedMessage;
    public int StatusCode => _statusCode;
    public override string Message => base.Message;
}
