namespace DraroVia.Common.Storage.ChangeTracker
{
    /// <summary>
    /// Tracks the changes of stored entities.
    /// </summary>
    public interface IChangeTracker
    {
    }
}
