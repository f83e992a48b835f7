using System.Collections.Generic;
using DraroVia.Common.Data.Model;


namespace DraroVia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// Defines an interface to a "data-service". A data service is an object that provides some business logic to load data models
    /// </summary>
    public interface IDataService<T> : IDataService where T : ModelObject
    {
        IReadOnlyCollection<T> Collection { get; }

        T Find(string id);
    }
}
