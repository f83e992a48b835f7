/*
 * Runs a command locally through BashToShellAdapter and turns the outcome into a CommandResult.
 * Execute chooses between two helpers. When arguments are present it blocks on the argument-aware
 * async helper; otherwise it uses the synchronous string helper. ExecuteAsync always goes through
 * the argument-aware helper. Each helper logs the command and its output. A ShellCommandException
 * is turned into a CommandResult built from the failed ShellCommand, so that failure returns as a
 * result rather than an exception; any other exception propagates.
 */
using System;
using System.Threading.Tasks;
using NLog;
using DraroVia.Utils;
using DraroVia.Utils.Linux;

namespace CommandExecutor.Bash
{
    public class BashCommandExecutorAdapter : ICommandExecutor
    {
        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        public CommandResult Execute(CommandDescriptor commandDescriptor)
        {
            // With a null array the lifted comparison is null > 0, which is false. So null and
            // empty arrays both take the plain string path, while an array such as {"-l"} takes
            // this branch.
            if (commandDescriptor.CommandArguments?.Length > 0)
            {
                // GetAwaiter().GetResult() blocks the calling thread until the helper finishes. It
                // rethrows an exception directly rather than wrapped in an AggregateException.
                return ExecuteBashCommandResultStringAsync(commandDescriptor.Command, null, commandDescriptor.CommandArguments).GetAwaiter().GetResult();
            }

            return ExecuteBashCommandResultString(commandDescriptor.Command);
        }

        public Task<CommandResult> ExecuteAsync(CommandDescriptor commandDescriptor)
        {
            // No length check here, so an empty or null argument array is passed on as it is.
            return ExecuteBashCommandResultStringAsync(commandDescriptor.Command, null, commandDescriptor.CommandArguments);
        }

        private CommandResult ExecuteBashCommandResultString(string command, int? timeoutMs = null)
        {
            _logger.Debug("ExecuteBash: " + command);
            try
            {
                int exitcode = 0;
                string error_output = "";
                // The exit code and error text come back through the out parameters. timeoutMs is
                // null when called from Execute.
                var result = BashToShellAdapter.ExecuteBashCommandErrorCheck(command, out exitcode, out error_output, false, timeoutMs);
                _logger.Debug("ExecuteBash result: '" + result + "'");
                return new CommandResult(exitcode, result, error_output);
            }
            catch (ShellCommandException ex)
            {
                // The exception carries the failed ShellCommand. Its details are logged, and its
                // exit code, output and error text become the returned result, so the caller sees
                // the failure through ExitCode and StdError.
                ShellCommand cmd = ex.Command;
                _logger.Error($"Execution error:{Environment.NewLine}CommadInput: {command}{Environment.NewLine}Commad: {cmd.CommandText}{Environment.NewLine}Arguments: {StringUtil.JoinFilter(", ", cmd.Arguments)}{Environment.NewLine}Exit code: {cmd.ExitCode}{Environment.NewLine}Output: {cmd.Output}{Environment.NewLine}Error output: {cmd.Error}{Environment.NewLine}Timeout: {cmd.CommandTimeout.TotalSeconds} sec{Environment.NewLine}Execution time: {cmd.ExecutionTime.TotalSeconds} sec{Environment.NewLine}Error message: {ex.Message}");
                _logger.Debug("Stack trace: " + ex.StackTrace);
                return new CommandResult(cmd.ExitCode, cmd.Output, cmd.Error);
            }
        }

        private async Task<CommandResult> ExecuteBashCommandResultStringAsync(string command, int? timeoutMs = null)
        {
            _logger.Debug("ExecuteBash: " + command);
            try
            {                
                ShellCommand result = await BashToShellAdapter.ExecuteBashCommandErrorCheckAsync(command, timeoutMs);
                string resultOutput = result.Output;
                string error_output = result.Error;
                int exitcodeOutput = result.ExitCode;
                _logger.Debug("ExecuteBash result: '" + resultOutput + "'");
                return new CommandResult(exitcodeOutput, resultOutput, error_output);
            }
            catch (ShellCommandException ex)
            {
                ShellCommand cmd = ex.Command;
                _logger.Error($"Execution error:{Environment.NewLine}CommadInput: {command}{Environment.NewLine}Commad: {cmd.CommandText}{Environment.NewLine}Arguments: {StringUtil.JoinFilter(", ", cmd.Arguments)}{Environment.NewLine}Exit code: {cmd.ExitCode}{Environment.NewLine}Output: {cmd.Output}{Environment.NewLine}Error output: {cmd.Error}{Environment.NewLine}Timeout: {cmd.CommandTimeout.TotalSeconds} sec{Environment.NewLine}Execution time: {cmd.ExecutionTime.TotalSeconds} sec{Environment.NewLine}Error message: {ex.Message}");
                _logger.Debug("Stack trace: " + ex.StackTrace);
                return new CommandResult(cmd.ExitCode, cmd.Output, cmd.Error);
            }
        }

        private async Task<CommandResult> ExecuteBashCommandResultStringAsync(string command, int? timeoutMs, params string[] args)
        {
            _logger.Debug("ExecuteBash: " + command);
            try
            {                
                // The arguments go to ExecuteCommandErrorCheckAsync separately from the command
                // text, unlike the bash-string calls in the other helpers.
                ShellCommand result = await BashToShellAdapter.ExecuteCommandErrorCheckAsync(command, timeoutMs, args);
                string resultOutput = result.Output;
                string error_output = result.Error;
                int exitcodeOutput = result.ExitCode;
                _logger.Debug("ExecuteBash result: '" + resultOutput + "'");
                return new CommandResult(exitcodeOutput, resultOutput, error_output);
            }
            catch (ShellCommandException ex)
            {
                ShellCommand cmd = ex.Command;
                _logger.Error($"Execution error:{Environment.NewLine}CommadInput: {command}{Environment.NewLine}Commad: {cmd.CommandText}{Environment.NewLine}Arguments: {StringUtil.JoinFilter(", ", cmd.Arguments)}{Environment.NewLine}Exit code: {cmd.ExitCode}{Environment.NewLine}Output: {cmd.Output}{Environment.NewLine}Error output: {cmd.Error}{Environment.NewLine}Timeout: {cmd.CommandTimeout.TotalSeconds} sec{Environment.NewLine}Execution time: {cmd.ExecutionTime.TotalSeconds} sec{Environment.NewLine}Error message: {ex.Message}");
                _logger.Debug("Stack trace: " + ex.StackTrace);
                return new CommandResult(cmd.ExitCode, cmd.Output, cmd.Error);
            }            
        }
    }
}
