using Microsoft.Extensions.Configuration;

namespace DraroVia.Common.Configuration
{
    public interface IPlatformParameters
    {
        bool Exists(string paramName);

        /// <summary>
        /// The return value reports whether the lookup succeeded; use paramValue only when it is
        /// true.
        /// </summary>
        bool TryGetParamValue(string paramName, out string paramValue);
         
        /// <summary>
        /// Exposes the underlying configuration root for reads beyond single named parameters.
        /// </summary>
        IConfigurationRoot AppConfig { get; }

        /// <summary>
        /// Устанавливает значение параметра в конфигурации
        /// </summary>
        /// <param name="paramName">Имя параметра</param>
        /// <param name="paramValue">Значение параметра</param>
        void SetParamValue(string paramName, string paramValue);
    }
}
