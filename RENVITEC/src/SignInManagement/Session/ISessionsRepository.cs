using System.Collections.Generic;
using System.Threading.Tasks;

namespace SignInManagement.Session;

/// <summary>
/// Sessions repository interface.
/// </summary>
public interface ISessionsRepository
{
    /// <summary>
    /// Gets all sessions.
    /// </summary>
    /// <returns>All sessions.</returns>
    IEnumerable<UserSession> GetSessions();

    /// <summary>
    /// Gets session by id.
    /// </summary>
    /// <param name="id">Session id.</param>
    /// <returns>Session with specified id. It is will not complete. See <see cref="UserSession.Complete"/>.</returns>
    UserSession GetSessionById(string id);

    /// <summary>
    /// Adds session.
    /// </summary>
    /// <param name="item">
    /// Session it self.
    /// </param>
    void Add(UserSession item);

    /// <summary>
    /// Removes session by id.
    /// </summary>
    /// <param name="id">Id of session.</param>
    void RemoveSession(string id);

    /// <summary>
    /// Removes session.
    /// </summary>
    /// <param name="session">Session to remove.</param>
    void RemoveSession(UserSession session);

    /// <summary>
    /// Cleans dead sessions.
    /// </summary>
    /// <returns>Awaitable task. The value contains number of sessions - cleaned.</returns>
    Task<int> CleanDeadSessionsAsync();
}
