namespace DraroVia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// Base class of the data services registered in the <see cref="IDataServiceRepository"/>
    /// </summary>
    public abstract class DataServiceBase : IDataService
    {
    }
}
