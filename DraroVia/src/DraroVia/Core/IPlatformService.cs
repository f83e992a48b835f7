using DraroVia.Common.Configuration;
using System;

namespace DraroVia.Core
{
    /// <summary>
    /// Defines a service
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// Runs the service
        /// </summary>
        void Run();

        /// <summary>
        /// Shutsdown the service (any open resources/services should be disconnected/closed here)
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Takes the command-line arguments and a callback that adjusts the platform configuration.
        /// </summary>
        void Initialize(string[] args, Action<IPlatformConfiguration> cfgAction);

    }
}
