namespace CommandExecutor
{
    /// <summary>
    /// Сообщения клиента.
    /// </summary>
    public static class ClientMessage
    {
        /// <summary>
        /// Пустая команда.
        /// </summary>
        public static readonly string COMMAND_IS_EMPTY = "Command is null or empty";

        /// <summary>
        /// Command descriptor is null.
        /// </summary>
        public static readonly string COMMAND_DESCRIPTOR_NULL = "CommandDescriptor is null";

        /// <summary>
        /// Ошибка подключения к ssh-серверу.
        /// </summary>
        public static readonly string SSH_CONNECTION_FAILED = "The connection to SSH server is failed";

        /// <summary>
        /// Сообщение о возможной ошибке на сервере.
        /// </summary>
        public static readonly string SSH_CONNECTION_ERROR = "Error occurred on connect to server, error_message: {0}";
    }
}
