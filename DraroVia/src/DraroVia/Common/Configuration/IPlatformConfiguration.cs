/*
 * Declares a typed service registry that also exposes the platform parameters, the component
 * binder and a settable build version.
 */
using System;
using System.Linq.Expressions;

namespace DraroVia.Common.Configuration
{
    public interface IPlatformConfiguration
    {
        T GetServiceInstance<T>() where T : class;

        /// <summary>
        /// The factory receives the configuration itself, so it can resolve other registered
        /// services.
        /// </summary>
        void RegisterService<T>(Func<IPlatformConfiguration, T> serviceConfigAction) where T : class;

        void RegisterService<T>(T implementationInstance) where T : class;

        IPlatformParameters PlatformParameters { get; }
        IPlatformComponentBinder PlatformComponents { get; }

        string BuildVersion { get; set; }
    }
}
