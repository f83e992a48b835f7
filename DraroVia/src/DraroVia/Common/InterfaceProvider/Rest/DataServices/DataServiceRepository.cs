/*
 * Resolves data services by type. It looks first among the instances registered on the repository
 * and then in the service provider it was built with.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// Provides the data services registered in the ASP services and the instances registered explicitly
    /// </summary>
    public class DataServiceRepository : IDataServiceRepository
    {
        private readonly IServiceProvider _services;
        private readonly List<IDataService> _instances = new List<IDataService>();

        public DataServiceRepository(IServiceProvider services)
        {
            _services = services;
        }

        public T GetService<T>() where T : class, IDataService
        {
            return GetService(typeof(T)) as T;
        }

        public object GetService(Type typeOfService)
        {
            lock (_instances)
            {
                // Takes the last registered instance that is assignable to the type. A later
                // registration therefore overrides an earlier one, and asking for a base type or
                // interface also matches.
                var instance = _instances.LastOrDefault(typeOfService.IsInstanceOfType);
                if (instance != null)
                    return instance;
            }

            // Returns null when no instance matches and no provider was given.
            return _services?.GetService(typeOfService);
        }

        public void RegisterService(IDataService srvInstance)
        {
            lock (_instances)
            {
                _instances.Add(srvInstance);
            }
        }
    }
}
