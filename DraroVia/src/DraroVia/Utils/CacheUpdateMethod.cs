/*
 * Names two cache update modes, synchronous and asynchronous, as plain enum values.
 */
namespace DraroVia.Utils
{
    public enum CacheUpdateMethod
    {
        SyncUpdate,
        AsyncUpdate
    }
}
