using DraroVia.Common.Configuration;
using System;
using System.Collections.Generic;

namespace DraroVia.Core.Services
{
    using IPlatformService = DraroVia.Common.IPlatformService;

    /// <summary>
    /// Services are keyed by the type argument used at registration, not the instance's runtime
    /// type, so a lookup must use that same type.
    /// </summary>
    internal class ServiceProvider : IPlatformServiceProvider
    {
        /// <summary>
        /// Platform services
        /// </summary>
        readonly Dictionary<Type, Object> _services = new Dictionary<Type, Object> (10);

        /// <summary>
        /// Return instance of service by type
        /// </summary>
        /// <typeparam name="T">type of service</typeparam>
        /// <returns>instance of service</returns>
        public T GetService<T>() where T : class, IPlatformService 
        {
            if (!_services.TryGetValue(typeof(T), out object service))
                return null;

            return service as T;
        }

        /// <summary>
        /// Register service
        /// </summary>
        /// <typeparam name="T">type of service</typeparam>
        /// <param name="serviceInstance">instance of service</param>
        public void RegisterService<T>(T serviceInstance) where T : class, IPlatformService 
        {
            // Dictionary.Add throws ArgumentException when a service is already registered for T.
            // A null instance is stored and later comes back as null.
            _services.Add(typeof(T), serviceInstance);
        }
    }
}
