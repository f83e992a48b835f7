using System;

namespace CommandExecutor
{
    /// <summary>
    /// Параметры для запуска команды.
    /// </summary>
    public class CommandDescriptor
    {
        /// <summary>
        /// Запускаемая команда.
        /// </summary>
        public string Command { get; set; } = string.Empty;

        /// <summary>
        /// Аргументы запускаемой команды.
        /// </summary>
        public string[] CommandArguments { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Нужны ли команде права Root-пользователя.
        /// </summary>
        public bool ElevantPriveleges { get; set; }

        /// <summary>
        /// Пароль для sudo.
        /// </summary>
        public string SudoPassword { get; set; } = string.Empty;
    }
}
