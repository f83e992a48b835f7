/*
 * Cache contract that adds dirty marking and entity retrieval to IUpdatable's Refresh.
 */
namespace DraroVia.Utils
{
    public interface ICache<T> : IUpdatable
    {
        void SetDirty();

        T GetCachedEntity();
    }
}
