using System.Threading.Tasks;

namespace SignInManagement;

/// <summary>
/// Used for cleaning auth entities - expired. Session, tokens and other.
/// </summary>
public interface IAuthEntitiesCleaner
{
    /// <summary>
    /// Starts automatic cleaner.
    /// </summary>
    void StartAutoCleaner();
    
    /// <summary>
    /// Cleans expired entities - sessions, tokens and other.
    /// </summary>
    /// <returns>Awaitable task.</returns>
    Task CleanAsync();
    
    /// <summary>
    /// Checks if need cleaning - cleans if true.
    /// </summary>
    /// <returns>Awaitable task.</returns>
    Task CleanIfNeedAsync();
}
