using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DraroVia.Common.Log;
using NLog;

namespace DraroVia.Utils
{
    /// <summary>
    /// A program run as a child process: arguments, input, timeout, and after <see cref="Execute"/> its exit code, output and error output.
    /// </summary>
    public class ShellCommand
    {
        private static readonly ILogger s_logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Buffered input is written once in Execute.
        /// </summary>
        private readonly StringBuilder _input = new StringBuilder();

        public ShellCommand(string commandText, params string[] arguments)
        {
            if (string.IsNullOrWhiteSpace(commandText))
            {
                throw new ArgumentException("'commandText' cannot be null or empty.", nameof(commandText));
            }

            CommandText = commandText;
            // Null arguments are dropped.
            AddArguments(arguments);
        }

        /// <summary>
        /// Program with optional leading arguments, separated by white space (e.g. "ip addr flush dev").
        /// </summary>
        public string CommandText { get; }

        /// <summary>
        /// Arguments passed as they are (no splitting, no quoting needed).
        /// </summary>
        public List<string> Arguments { get; } = new List<string>();

        public TimeSpan CommandTimeout { get; private set; } = ShellHelper.DefaultTimeout;

        /// <summary>
        /// The exit code check is on by default, and the error output check is off.
        /// </summary>
        public bool CheckExitCode { get; private set; } = true;

        public bool CheckErrorOutput { get; private set; }

        public int ExitCode { get; private set; }

        public string Output { get; private set; } = string.Empty;

        public string Error { get; private set; } = string.Empty;

        public TimeSpan ExecutionTime { get; private set; }

        public ShellCommand AddArguments(params string[] arguments)
        {
            if (arguments != null)
            {
                Arguments.AddRange(arguments.Where(a => a != null));
            }

            return this;
        }

        /// <summary>
        /// Adds text written to the standard input of the process.
        /// </summary>
        public ShellCommand AddInput(string input)
        {
            _input.Append(input);
            // Null input adds nothing. Other input ends with exactly one newline, so "a" becomes
            // "a\n" and "b\n" stays "b\n".
            if (input != null && !input.EndsWith("\n"))
            {
                _input.Append('\n');
            }

            return this;
        }

        public ShellCommand SetCheckExitCode(bool checkExitCode)
        {
            CheckExitCode = checkExitCode;
            return this;
        }

        public ShellCommand SetTimeout(TimeSpan timeout)
        {
            CommandTimeout = timeout;
            return this;
        }

        /// <param name="timeout">Time after which the process is killed and <see cref="ShellCommandTimeoutException"/> is thrown.</param>
        /// <param name="checkExitCode">Throw <see cref="ShellCommandException"/> when the exit code is not 0.</param>
        /// <param name="checkErrorOutput">Throw <see cref="ShellCommandException"/> when the process wrote to its error output.</param>
        public ShellCommand SetSettings(TimeSpan timeout, bool checkExitCode, bool checkErrorOutput)
        {
            CommandTimeout = timeout;
            CheckExitCode = checkExitCode;
            CheckErrorOutput = checkErrorOutput;
            return this;
        }

        /// <summary>
        /// Runs the command and waits for it to finish.
        /// </summary>
        /// <exception cref="ShellCommandTimeoutException">The command did not finish in <see cref="CommandTimeout"/>.</exception>
        /// <exception cref="ShellCommandException">Exit code or error output check failed.</exception>
        public ShellCommand Execute()
        {
            // CommandText is split on any white space. The first word is the program, and the rest
            // go before Arguments. "ip addr flush dev" plus "eth0" runs ip with addr, flush, dev,
            // eth0, so no word of CommandText can contain a space.
            var parts = CommandText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Redirection requires UseShellExecute false. No shell is involved, so arguments get
            // no expansion and need no quoting.
            var startInfo = new ProcessStartInfo(parts[0])
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var arg in parts.Skip(1).Concat(Arguments))
            {
                startInfo.ArgumentList.Add(arg);
            }

            var output = new StringBuilder();
            var error = new StringBuilder();
            var stopwatch = Stopwatch.StartNew();

            s_logger.Trace("Executing command [command: '{0}', timeout: '{1}']", this, CommandTimeout);

            using (var process = new Process { StartInfo = startInfo })
            {
                // The handlers run on pool threads, hence the locks in AppendLine and when copying
                // below.
                process.OutputDataReceived += (s, e) => AppendLine(output, e.Data);
                process.ErrorDataReceived += (s, e) => AppendLine(error, e.Data);
                process.Start();
                // Reading starts before input is written, so a process that fills its output pipe
                // before reading stdin does not leave both sides waiting.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                try
                {
                    if (_input.Length > 0)
                    {
                        process.StandardInput.Write(_input.ToString());
                    }

                    // Stdin is closed even when there is no input, so a program that reads it gets
                    // end of file instead of waiting until the timeout.
                    process.StandardInput.Close();
                }
                catch (IOException e)
                {
                    // The process exited without reading its input
                    s_logger.Trace(e, "Failed to write the input of a command [command: '{0}']", this);
                }

                bool exited = process.WaitForExit(CommandTimeout);
                if (!exited)
                {
                    try
                    {
                        // true also ends the child processes of the command.
                        process.Kill(true);
                    }
                    catch (InvalidOperationException)
                    {
                        // Already exited
                    }
                }

                // The wait without a timeout also waits for the asynchronous readers to reach end
                // of stream, so Output and Error are complete.
                process.WaitForExit();
                ExecutionTime = stopwatch.Elapsed;
                ExitCode = process.ExitCode;
                lock (output)
                {
                    Output = output.ToString();
                }
                lock (error)
                {
                    Error = error.ToString();
                }

                // Output, Error and ExitCode are set before the timeout exception, so the caller
                // can inspect them.
                if (!exited)
                {
                    throw new ShellCommandTimeoutException(this);
                }
            }

            s_logger.Trace("Command finished [command: '{0}', exitCode: '{1}', time: '{2}']", this, ExitCode, ExecutionTime);

            // The exit code is checked first, so a nonzero code is reported even when error output
            // is also checked.
            if (CheckExitCode && ExitCode != 0)
            {
                throw new ShellCommandException(this, $"Command '{this}' failed with exit code {ExitCode}. {Error}".Trim());
            }

            // Any error output fails this check, even when the exit code is 0.
            if (CheckErrorOutput && Error.Length > 0)
            {
                throw new ShellCommandException(this, $"Command '{this}' wrote to the error output: {Error.Trim()}");
            }

            return this;
        }

        /// <summary>
        /// Writes <see cref="Output"/> to a file (UTF-8 when <paramref name="encoding"/> is null).
        /// </summary>
        public ShellCommand WriteOutputToFile(string path, Encoding encoding = null)
        {
            // Overwrites an existing file. The default encoding is UTF-8 without a BOM.
            File.WriteAllText(path, Output, encoding ?? new UTF8Encoding(false));
            return this;
        }

        public override string ToString()
        {
            // Used for logging and messages only. The process receives Arguments unquoted.
            return Arguments.Count == 0 ? CommandText : CommandText + " " + string.Join(" ", Arguments.Select(Quote));
        }

        private static string Quote(string arg)
        {
            // "eth0" stays as it is, "my file" is wrapped in single quotes, a'b becomes 'a'\''b',
            // and an empty argument becomes ''.
            return arg.Length > 0 && arg.All(c => char.IsLetterOrDigit(c) || "-_./=:,@%+".IndexOf(c) >= 0)
                ? arg
                : "'" + arg.Replace("'", "'\\''") + "'";
        }

        private void AppendLine(StringBuilder target, string line)
        {
            // A null line marks the end of the stream.
            if (line == null)
            {
                return;
            }

            try
            {
                lock (target)
                {
                    target.Append(line).Append('\n');
                }
            }
            catch (Exception e)
            {
                // A failure is logged and does not end the command.
                s_logger.Error(e, Messages.Error.FailedToAppendOutput, this);
            }
        }
    }
}
