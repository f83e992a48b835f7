using System.Threading.Tasks;

namespace CommandExecutor
{
    /// <summary>
    /// Исполнитель команд.
    /// </summary>
    public interface ICommandExecutor
    {
        /// <summary>
        /// Выполянет команду в ОС.
        /// </summary>
        /// <param name="commandDescriptor">Параметры выполнения команды в ОС.</param>
        /// <returns>Результат выполнения команды в ОС.</returns>
        CommandResult Execute(CommandDescriptor commandDescriptor);

        /// <summary>
        /// Выполянет команду в ОС.
        /// </summary>
        /// <param name="commandDescriptor">Параметры выполнения команды в ОС.</param>
        /// <returns>Результат выполнения команды в ОС.</returns>
        Task<CommandResult> ExecuteAsync(CommandDescriptor commandDescriptor);
    }
}
