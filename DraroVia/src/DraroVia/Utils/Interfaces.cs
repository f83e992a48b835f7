namespace DraroVia.Utils
{
    /// <summary>
    /// Offers basic update mechanism
    /// </summary>
    public interface IUpdatable
    {
        /// <summary>
        /// With the defaults, a plain Refresh() forces a refresh but need not run synchronously.
        /// </summary>
        void Refresh(bool forceRefresh = true, bool forceSync = false);
    }

    /// <summary>
    /// Enables basic control over a manager class
    /// </summary>
    public interface IManager
    {
        /// <summary>
        /// Resets
        /// </summary>
        void Reset();

        /// <summary>
        /// Initializes
        /// </summary>
        void Initialize(object data = null);
    }
}
