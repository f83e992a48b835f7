namespace CommandExecutor
{
    /// <summary>
    /// Представление результата выполнения команды в ОС.
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Созавать объект <see cref="CommandResult"></see>.
        /// </summary>
        public CommandResult()
        {
            // Only StdOut gets a default here, so StdError stays null and ExitCode stays 0 until
            // set; callers reading StdError must handle null.
            StdOut = string.Empty;
        }

        /// <summary>
        /// Создавать объект <see cref="CommandResult"></see>.
        /// </summary>
        /// <param name="exitCode">Код завершения.</param>
        /// <param name="stdOut">Поток вывода.</param>
        /// <param name="stdError">Поток ошибок.</param>
        public CommandResult(int exitCode, string stdOut, string stdError)
        {
            // Arguments are stored as given, with no null checks, so a null stream argument stays
            // null.
            ExitCode = exitCode;
            StdError = stdError;
            StdOut = stdOut;
        }

        /// <summary>
        /// Код завершения команды в ОС.
        /// </summary>
        public int ExitCode { get; set; }

        /// <summary>
        /// Стандартный выходной поток консоли.
        /// </summary>
        public string StdOut { get; set; }
        
        /// <summary>
        /// Ошибки возникщие при выполнении команды в ОС.
        /// </summary>
        public string StdError { get; set; }
    }
}
