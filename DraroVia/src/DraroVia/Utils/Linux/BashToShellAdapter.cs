using System;
using System.Threading.Tasks;

namespace DraroVia.Utils.Linux
{
    /// <summary>
    /// Bash command lines run through <see cref="ShellHelper"/>. Methods named ErrorCheck throw
    /// <see cref="ShellCommandException"/> when the exit code is not 0; the others return whatever the command gave.
    /// </summary>
    public static class BashToShellAdapter
    {
        public class BashCommandResult
        {
            public string Result { get; set; }

            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// The output and exit code are discarded.
        /// </summary>
        public static void ExecuteBashCommand(string command)
        {
            ShellHelper.ExecuteBashCommand(command, null, false);
        }

        /// <summary>
        /// Runs a command line and returns its standard output.
        /// </summary>
        public static string ExecuteBashCommandWithRedirectOutput(string command)
        {
            return ShellHelper.ExecuteBashCommand(command, null, false).Output;
        }

        public static Task<BashCommandResult> ExecuteBashCommandAsync(string command)
        {
            // Task.Run moves the blocking shell call onto the thread pool.
            return Task.Run(() =>
            {
                var cmd = ShellHelper.ExecuteBashCommand(command, null, false);
                // Result loses trailing white space; ErrorMessage is kept as it came.
                return new BashCommandResult { Result = cmd.Output.TrimEnd(), ErrorMessage = cmd.Error };
            });
        }

        /// <param name="checkErrorOutput">Throw also when the command wrote to its error output.</param>
        public static string ExecuteBashCommandErrorCheck(string command, out int exitCode, out string errorOutput, bool checkErrorOutput, int? timeoutMs)
        {
            var cmd = ShellHelper.CreateCommand("bash", "-c", command).SetSettings(GetTimeout(timeoutMs), true, checkErrorOutput).Execute();
            exitCode = cmd.ExitCode;
            errorOutput = cmd.Error;
            return cmd.Output;
        }

        public static Task<ShellCommand> ExecuteBashCommandErrorCheckAsync(string command, int? timeoutMs)
        {
            return Task.Run(() => ShellHelper.ExecuteBashCommand(command, GetTimeout(timeoutMs), true));
        }

        /// <summary>
        /// Runs a program (not through bash) with its arguments.
        /// </summary>
        public static Task<ShellCommand> ExecuteCommandErrorCheckAsync(string command, int? timeoutMs, params string[] args)
        {
            // Arguments go to the program as given, so bash quoting and expansion do not apply.
            return Task.Run(() => ShellHelper.CreateCommand(command, args).SetTimeout(GetTimeout(timeoutMs)).Execute());
        }

        private static TimeSpan GetTimeout(int? timeoutMs)
        {
            // Null means ShellHelper.DefaultTimeout; 0 is a zero timeout, not the default.
            return timeoutMs.HasValue ? TimeSpan.FromMilliseconds(timeoutMs.Value) : ShellHelper.DefaultTimeout;
        }
    }
}
