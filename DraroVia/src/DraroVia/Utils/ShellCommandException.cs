using System;

namespace DraroVia.Utils
{
    /// <summary>
    /// A shell command failed; <see cref="Command"/> holds its exit code and outputs.
    /// </summary>
    public class ShellCommandException : Exception
    {
        /// <summary>
        /// innerException is optional; the command is kept so handlers can read the exit code and
        /// outputs of the failed run.
        /// </summary>
        public ShellCommandException(ShellCommand command, string message, Exception innerException = null)
            : base(message, innerException)
        {
            Command = command;
        }

        public ShellCommand Command { get; }
    }

    /// <summary>
    /// A shell command did not finish in its timeout and was killed.
    /// </summary>
    public class ShellCommandTimeoutException : ShellCommandException
    {
        /// <summary>
        /// The message uses the command's own timeout, e.g. "300 sec" for the five-minute default,
        /// so the command must not be null.
        /// </summary>
        public ShellCommandTimeoutException(ShellCommand command)
            : base(command, $"Command '{command}' did not finish in {command.CommandTimeout.TotalSeconds} sec and was killed.")
        {
        }
    }
}
