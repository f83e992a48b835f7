using System;

namespace DraroVia.Utils
{
    /// <summary>
    /// Runs programs and bash command lines as child processes.
    /// </summary>
    public static class ShellHelper
    {
        /// <summary>
        /// ExecuteBashCommand uses this when the caller passes no timeout; five minutes shows as
        /// 300 sec in timeout messages.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Creates a command; <paramref name="command"/> is a program with optional leading arguments (e.g. "id -u").
        /// </summary>
        public static ShellCommand CreateCommand(string command, params string[] args)
        {
            // This only builds the command. Nothing runs until Execute is called, so callers can
            // still change timeout and settings first.
            return new ShellCommand(command, args);
        }

        /// <summary>
        /// Runs a program and waits for it; throws <see cref="ShellCommandException"/> when its exit code is not 0.
        /// </summary>
        public static ShellCommand ExecuteCommand(string command, params string[] args)
        {
            return CreateCommand(command, args).Execute();
        }

        /// <summary>
        /// Runs a command line with 'bash -c' (pipes, redirections, quoting as in bash).
        /// </summary>
        public static ShellCommand ExecuteBashCommand(string command, TimeSpan? timeout = null, bool checkExitCode = true)
        {
            // The whole command line is one argument after -c, so bash does the splitting, quoting
            // and expansion, not the caller.
            return CreateCommand("bash", "-c", command)
                .SetTimeout(timeout ?? DefaultTimeout)
                .SetCheckExitCode(checkExitCode)
                .Execute();
        }
    }
}
