/*
 * Runs commands on a remote host with SSH.NET and opens a fresh connection per call from the
 * stored address and credentials. Without elevated privileges the command goes through RunCommand.
 * With elevated privileges it drives an interactive shell: it waits for a prompt, sends the sudo
 * command, answers a password prompt if one appears, then reads the exit code with a follow-up
 * echo. Both paths connect through ConnectToServer. A false result from it becomes a CommandResult
 * with exit code -1 instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CommandExecutor.Exceptions;
using NLog;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace CommandExecutor.Ssh
{
    /// <summary>
    /// Исполнитель SSH-команд.
    /// </summary>
    public class SshCommandExecutor : ICommandExecutor
    {
        /// <summary>
        /// Returned as ExitCode after a failed connection, a missing RunCommand status or an
        /// unparsed echo.
        /// </summary>
        private const int DefaultExitCode = -1;
        /// <summary>
        /// Each Expect call in the shell session waits up to this many minutes.
        /// </summary>
        private const int ShellTimeoutMin = 1;
        private const int ConnectServerAttempts = 5;
        private const int ReconnectServerTimeoutSec = 5;
        private readonly string _ip;
        private readonly string _user;
        private readonly string _password;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        ///<summary>
        /// Создает SSH-клиента.
        ///</summary>
        ///<param name="ip">IP-адрес ssh-сервера.</param>
        ///<param name="user">Имя пользователя на ssh-сервере.</param>
        ///<param name="password">Пароль пользователя на ssh-сервере.</param>
        public SshCommandExecutor(string ip, string user, string password)
        {
            _ip = ip;
            _user = user;
            _password = password;
        }

        public CommandResult Execute(CommandDescriptor commandDescriptor)
        {
            if (commandDescriptor == null)
            {
                throw new SpdkClientException(ClientMessage.COMMAND_DESCRIPTOR_NULL);
            }

            if (string.IsNullOrWhiteSpace(commandDescriptor.Command))
            {
                throw new SpdkClientException(ClientMessage.COMMAND_IS_EMPTY);
            }

            _logger.Debug($"Execute bash command: {Environment.NewLine}{commandDescriptor.Command}");

            return commandDescriptor.ElevantPriveleges ? ExecuteSudoCommand(commandDescriptor) : ExecuteNoneSudoCommand(commandDescriptor);
        }

        public Task<CommandResult> ExecuteAsync(CommandDescriptor commandDescriptor)
        {
            // Runs the synchronous Execute on a thread pool thread. Validation exceptions surface
            // through the returned task.
            return Task.Run(() => Execute(commandDescriptor));
        }

        private CommandResult ExecuteNoneSudoCommand(CommandDescriptor commandDescriptor)
        {
            using (var sshClient = new SshClient(_ip, _user, _password))
            {
                var isSuccessConnection = ConnectToServer(sshClient);
                if (!isSuccessConnection)
                {
                    return new CommandResult { ExitCode = DefaultExitCode, StdError = ClientMessage.SSH_CONNECTION_FAILED };
                }

                _logger.Debug("Connected to ssh.");
                using var result = sshClient.RunCommand(commandDescriptor.Command);
                sshClient.Disconnect();
                _logger.Debug($"process exitcode: {result.ExitStatus}");
                _logger.Debug($"Standart output: {Environment.NewLine}{result.Result}");
                _logger.Debug($"Error output: {Environment.NewLine}{result.Error}");
                // A null ExitStatus maps to -1.
                return new CommandResult(result.ExitStatus ?? DefaultExitCode, result.Result, result.Error);
            }
        }

        private CommandResult ExecuteSudoCommand(CommandDescriptor commandDescriptor)
        {
            try
            {
                // Prefixes sudo unless the first space-separated token already contains it: "ls
                // -l" becomes "sudo ls -l", and "sudo ls" stays as it is. The change is written
                // back into the caller's descriptor, so reusing that object adds no second prefix.
                if (commandDescriptor.Command.Split(' ')?.ElementAtOrDefault(0)?.Contains("sudo") == false)
                {
                    commandDescriptor.Command = $"sudo {commandDescriptor.Command}";
                }

                string output = string.Empty;
                using var sshClient = new SshClient(_ip, _user, _password);
                var isSuccessConnection = ConnectToServer(sshClient);
                if (!isSuccessConnection)
                {
                    return new CommandResult { ExitCode = DefaultExitCode, StdError = ClientMessage.SSH_CONNECTION_FAILED };
                }

                _logger.Debug("Connected to ssh.");
                int exitStatus = 0;
                var terminalModes = new Dictionary<TerminalModes, uint>();
                // The arguments set terminal name, 255 columns, 50 rows, 800 by 600 pixels and a
                // 1024-byte buffer, with no terminal modes.
                using (var shellStream = sshClient.CreateShellStream("Tail", 255, 50, 800, 600, 1024, terminalModes))
                {
                    _logger.Debug("ShellSream created. Expecting user promt.");
                    // Waits for the first $ or > so the command is written only once a prompt has
                    // appeared. The matched text is only logged.
                    var userPromt = shellStream.Expect(new Regex(@"[$>]"), TimeSpan.FromMinutes(ShellTimeoutMin));
                    _logger.Debug($"Get: '{userPromt}'");

                    _logger.Debug($"Write command '{commandDescriptor.Command}' to the shell.");
                    shellStream.WriteLine(commandDescriptor.Command);
                    Thread.Sleep(1000); // задержка после ввода команды, затем может появится запрос пароля. 
                    _logger.Debug("Expecting password or user prompt.");
                    // Stops at the first $, #, > or colon, and text containing a colon is treated
                    // as a password prompt. Without one, text like "sudo ls\r\nfile.txt\r\n$" is
                    // split into lines, the last line is dropped and the second is kept, giving
                    // "file.txt".
                    var expectResult = shellStream.Expect(new Regex(@"([$#>:])"), TimeSpan.FromMinutes(ShellTimeoutMin));
                    if (expectResult?.Contains(":") == true)
                    {
                        _logger.Debug("Send password.");
                        shellStream.WriteLine(commandDescriptor.SudoPassword);
                        // Reads up to the next prompt character and keeps only the first trimmed
                        // line, so multi-line output is cut to one line.
                        output = shellStream.Expect(new Regex(@"[$#>]"), TimeSpan.FromMinutes(ShellTimeoutMin))?.Trim().Split("\r\n")[0];
                    }
                    else
                    {
                        // no password asked: the output follows the echoed command, before the prompt
                        output = expectResult?.Trim().Split("\r\n").SkipLast(1).ElementAtOrDefault(1);
                    }

                    // $? still holds the sudo command's status. The echoed input line cannot match
                    // the pattern below, since "$?" is not digits, so the match comes from the
                    // printed value.
                    shellStream.WriteLine(" echo exitcode=$?");
                    Regex exitCodeExpectPattern = new Regex("exitcode=([0-9]+)");
                    var exitCodeMatch = exitCodeExpectPattern.Match(shellStream.Expect(exitCodeExpectPattern, TimeSpan.FromMinutes(ShellTimeoutMin)) ?? string.Empty);
                    // "exitcode=1" gives 1. A null from Expect becomes an empty string and leaves
                    // -1.
                    exitStatus = exitCodeMatch.Success ? int.Parse(exitCodeMatch.Groups[1].Value) : DefaultExitCode;
                    _logger.Debug($"Exit code: '{exitStatus}'.");
                }

                sshClient.Disconnect();
                _logger.Trace($"Execute ssh command result: '{output}'. ExitStatus: '{exitStatus}'.");
                _logger.Debug($"process exitcode: {exitStatus}");
                _logger.Debug($"Standart output: {Environment.NewLine}{output}");
                return new CommandResult(exitStatus, output ?? string.Empty, null);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to execute ssh command. Exception message: '{ex.Message}'. Exception type: '{ex.GetType().FullName}'.");
                // Any failure, including a SpdkClientException from ConnectToServer, is logged and
                // wrapped again.
                throw new SpdkClientException(ex);
            }
        }

        private bool ConnectToServer(SshClient sshClient)
        {
            if (sshClient == null)
            {
                throw new SpdkClientException(new ArgumentNullException(nameof(sshClient)));
            }

            try
            {
                int i = 0;
                do
                {
                    i++;
                    try
                    {
                        // The filter swallows exceptions other than SshAuthenticationException on
                        // attempts 1 to 4. An authentication failure, or any exception on attempt
                        // 5, goes to the outer catch. With a host that keeps refusing, four
                        // failures are swallowed with 5-second sleeps between them, then the fifth
                        // throws after about 20 seconds.
                        sshClient.Connect();
                    }
                    catch (Exception ex) when (ex is not SshAuthenticationException && i < ConnectServerAttempts)
                    {
                        // not connected: the next attempt follows below
                    }

                    if (sshClient.IsConnected)
                    {
                        _logger.Debug("Connect to SSH server is successfully");
                        return true;
                    }

                    _logger.Warn($"is_connected:{sshClient.IsConnected}");
                    _logger.Warn($"attempt:{i}");
                    Thread.Sleep(TimeSpan.FromSeconds(ReconnectServerTimeoutSec));
                }
                while (i < ConnectServerAttempts);

                _logger.Error("The connection to SSH server is failed");
                // Reached only when five attempts neither connected nor threw past the filter.
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format(ClientMessage.SSH_CONNECTION_ERROR, ex.Message));
                // The client is disconnected and disposed before the exception is rethrown as a
                // SpdkClientException.
                sshClient.Disconnect();
                sshClient.Dispose();
                throw new SpdkClientException(string.Format(ClientMessage.SSH_CONNECTION_ERROR, ex.Message));
            }
        }
    }
}
