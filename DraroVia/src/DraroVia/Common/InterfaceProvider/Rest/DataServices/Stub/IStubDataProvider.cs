using Newtonsoft.Json;

namespace DraroVia.Common.InterfaceProvider.Rest.DataServices.Stub
{
    /// <summary>
    /// Provides basic file load/saveData routines for development Prototypes. 
    /// </summary>
    public interface IStubDataProvider
    {
        /// <summary>
        /// Loads the data from the specified relative URL
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The relative URL.</param>
        /// <returns>T.</returns>
        T LoadData<T>(string url) where T:class;

        /// <summary>
        /// Saves the data to the specified URl
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="data"></param>
        void SaveData<T>(string url, T data) where T:class;
    }
}
