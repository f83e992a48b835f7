/*
 * Runs an action or function as a named service command through
 * ServiceCommandExecutor.ExecuteFunction and returns its CommandResponse. Each overload catches
 * exceptions thrown by the command and turns them into a failed response carrying that exception.
 * Success yields a complete response that is empty or wraps the returned object. The command name
 * defaults to the calling member's name, and every response passes through
 * CommandHelper.ValidateOperationResultValue before it is returned.
 */
using System;
using System.Runtime.CompilerServices;
using DraroVia.Common.Command;
using DraroVia.Common.DTO;
using DraroVia.Core.Command.Executors;

namespace MetricsStore.Utils.Rest;

public static class CommandExecutor
{
    /// <summary>
    /// With CallerMemberName, a member named Foo that calls this without a name runs a command
    /// named "Foo".
    /// </summary>
    public static CommandResponse ExecuteCommandAsync(Action command, [CallerMemberName] string commandName = null)
    {
        if (command == null)
            throw new ArgumentNullException(nameof(command));

        var response = ServiceCommandExecutor.ExecuteFunction(context =>
        {
            try
            {
                // Only exceptions from the command are caught here. Exceptions from
                // ExecuteFunction itself or from the validation step propagate to the caller.
                command.Invoke();
                return CommandResponse.CreateCompleteResponse(DtoOperationResult.Complete());
            }
            catch (Exception exception)
            {
                return CommandResponse.CreateFailResponseWithOperationResult(exception);
            }
        }, commandName);

        CommandHelper.ValidateOperationResultValue(response);

        return response;
    }

    /// <summary>
    /// Same flow, but the command receives the ICommandExecutionContext that ExecuteFunction
    /// supplies.
    /// </summary>
    public static CommandResponse ExecuteCommandWithContextAsync(Action<ICommandExecutionContext> command,
        [CallerMemberName] string commandName = null)
    {
        if (command == null)
            throw new ArgumentNullException(nameof(command));

        var response = ServiceCommandExecutor.ExecuteFunction(context =>
        {
            try
            {
                command.Invoke(context);
                return CommandResponse.CreateCompleteResponse(DtoOperationResult.Complete());
            }
            catch (Exception exception)
            {
                return CommandResponse.CreateFailResponseWithOperationResult(exception);
            }
        }, commandName);

        CommandHelper.ValidateOperationResultValue(response);

        return response;
    }

    /// <summary>
    /// T must be a class with a parameterless constructor, and the returned object becomes the
    /// payload of DtoOperationResult.Complete.
    /// </summary>
    public static CommandResponse ExecuteCommandAsync<T>(Func<T> command, [CallerMemberName] string commandName = null) where T : class, new()
    {
        if (command == null)
            throw new ArgumentNullException(nameof(command));

        var response = ServiceCommandExecutor.ExecuteFunction(context =>
        {
            try
            {
                T result = command.Invoke();
                return CommandResponse.CreateCompleteResponse(DtoOperationResult.Complete(result));
            }
            catch (Exception exception)
            {
                return CommandResponse.CreateFailResponseWithOperationResult(exception);
            }
        }, commandName);

        CommandHelper.ValidateOperationResultValue(response);

        return response;
    }

    public static CommandResponse ExecuteCommandWithContextAsync<T>(Func<ICommandExecutionContext, T> command, [CallerMemberName] string commandName = null) where T : class, new()
    {
        if (command == null)
            throw new ArgumentNullException(nameof(command));

        var response = ServiceCommandExecutor.ExecuteFunction(context =>
        {
            try
            {
                T result = command.Invoke(context);
                return CommandResponse.CreateCompleteResponse(DtoOperationResult.Complete(result));
            }
            catch (Exception exception)
            {
                return CommandResponse.CreateFailResponseWithOperationResult(exception);
            }
        }, commandName);

        CommandHelper.ValidateOperationResultValue(response);

        return response;
    }

    /// <summary>
    /// One shared no-op delegate, so dummy commands allocate no new delegate per call.
    /// </summary>
    private static readonly Action s_dummyAction = () => { };

    /// <summary>
    /// Dummy command for overriding command for dependent subscriber.
    /// </summary>
    public static CommandResponse ExecuteDummyCommand([CallerMemberName] string commandName = null)
    {
        // Runs the no-op under the caller's name, which gives a complete response registered for
        // that name.
        return ExecuteCommandAsync(s_dummyAction, commandName);
    }
}
