using System.Collections.Generic;
using DraroVia.Common.Data.Model;


namespace DraroVia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// Marks a "data-service" that can be looked up in the <see cref="IDataServiceRepository"/>
    /// </summary>
    public interface IDataService
    {
    }

    /// <summary>
    /// Defines an interface to a "data-service". A data service is an object that provides some business logic to load data models
    /// </summary>
    public interface IDataService<T> : IDataService where T : ModelObject
    {
        /// <summary>
        /// Typed data service: a read-only view of its models plus lookup by Id.
        /// </summary>
        IReadOnlyCollection<T> Collection { get; }

        T Find(string id);
    }
}
