using System;
using DraroVia.Common.Command;

namespace DraroVia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// Defines an interface that provides access to a list of <see cref="IDataService"/> models used
    /// to generate the public API
    /// </summary>
    public interface IDataServiceRepository
    {
        /// <summary>
        /// Gets a platform service for the specified type
        /// </summary>
        /// <typeparam name="T">Type of the <see cref="IDataService"/></typeparam>
        /// <returns>A platform service otherwise null</returns>
        T GetService<T>() where T : class, IDataService;

        /// <summary>
        /// Untyped lookup for when the service type is known only at runtime. The caller must cast
        /// the result.
        /// </summary>
        object GetService(Type typeOfService);

        /// <summary>
        /// Adds an instance that later GetService calls can return.
        /// </summary>
        void RegisterService(IDataService srvInstance);
    }
}
