using DraroVia.Common;
using DraroVia.Common.Services;
using DraroVia.Common.Storage;

namespace MetricsStore.Utils.Extensions
{
    /// <summary>
    /// Extensions for <see cref="IPlatform" /> service
    /// </summary>
    public static class IPlatformExtensions
    {
        /// <summary>
        /// Returns <see cref="IPersistStorage" /> service implementation
        /// </summary>
        public static IPersistStorage GetPersistStorage(this IPlatform platform) =>
            platform.Services.GetService<IPersistService>().Storage;

        /// <summary>
        /// Creates <see cref="JsonObjectDataProvider{T}"/> for object with corresponding UID in specified <paramref name="storage" />.
        /// </summary>
        /// <typeparam name="T">Type of <see cref="JsonObjectDataProvider{T}"/> object to create.</typeparam>
        /// <param name="objUid">Uid of an object which should be stored in corresponding parameter.</param>
        /// <param name="storage"><see cref="IPersistStorage"/> to use for object serializing.</param>
        /// <param name="defaultObjectFactory">Default object create method.</param>
        /// <returns>initialized new instance of <see cref="JsonObjectDataProvider{T}"/>.</returns>
        public static JsonObjectDataProvider<T> CreateJsonObjectDataProvider<T>(this IPersistStorage storage, string objUid, System.Func<string, T> defaultObjectFactory = null)
            where T : class => new(storage, objUid, defaultObjectFactory: defaultObjectFactory);
    }
}
