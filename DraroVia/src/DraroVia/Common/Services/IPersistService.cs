/*
 * Platform service exposing a default persistent storage and creating further storages from a path
 * and a database name.
 */
using DraroVia.Common.Storage;
using DraroVia.Common.Configuration;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace DraroVia.Common.Services
{
    public interface IPersistService: IPlatformService
    {
        IPersistStorage Storage { get; }

        IPersistStorage CreatePersistStorage(string path, string databaseName);
    }
}
