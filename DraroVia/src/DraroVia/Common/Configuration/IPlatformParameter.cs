namespace DraroVia.Common.Configuration
{
    /// <summary>
    /// Параметр приложения из App.config
    /// </summary>
    public interface IPlatformParameter
    {
        /// <summary>
        /// Значение параметра из конфигурационного файла
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Имя параметра конфигурационного файла
        /// </summary>
        string Name { get; }
    }
}
