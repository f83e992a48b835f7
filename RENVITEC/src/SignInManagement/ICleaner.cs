using System.Threading.Tasks;

namespace SignInManagement;
/// <summary>
/// Cleaner interface used for automatically clean expired entities - sessions, tokens and other.
/// </summary>
public interface ICleaner
{
    /// <summary>
    /// Clean entities.
    /// </summary>
    /// <returns>Awaitable task.</returns>
    Task CleanAsync();
}
