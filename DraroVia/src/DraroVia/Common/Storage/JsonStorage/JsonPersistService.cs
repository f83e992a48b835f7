/*
 * Creates JSON-file storages in a given folder; Storage is the one for the default database
 * PlatformStorage, and each CreatePersistStorage call returns a new storage for another file.
 */
using DraroVia.Common.Services;

namespace DraroVia.Common.Storage.JsonStorage
{
    /// <summary>
    /// <see cref="IPersistService"/> whose storages are JSON files.
    /// </summary>
    public class JsonPersistService : IPersistService
    {
        public const string DefaultDatabaseName = "PlatformStorage";

        public JsonPersistService(string path)
        {
            Storage = CreatePersistStorage(path, DefaultDatabaseName);
        }

        public IPersistStorage Storage { get; }

        public IPersistStorage CreatePersistStorage(string path, string databaseName) => new JsonPersistStorage(path, databaseName);
    }
}
