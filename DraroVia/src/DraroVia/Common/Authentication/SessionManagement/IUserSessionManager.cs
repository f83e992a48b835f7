using System.Collections.Generic;

namespace DraroVia.Common.Authentication.SessionManagement
{
    /// <summary>
    /// User session manager
    /// </summary>
    public interface IUserSessionManager
    {
        /// <summary>
        /// Creates new session
        /// </summary>
        UserSession CreateNewSession(string userId);

        /// <summary>
        /// Removes session by id
        /// </summary>
        void RemoveSession(string sessionId);

        /// <summary>
        /// Removes all user sessions
        /// </summary>
        void RemoveUserSessions(string userUid);

        /// <summary>
        /// Finds user sessions by user id
        /// </summary>
        List<UserSession> FindUserSessions(string userUid);

        /// <summary>
        /// Finds session by session id
        /// </summary>
        UserSession FindSession(string sessionId);

        /// <summary>
        /// Validates session by session id and user id
        /// </summary>
        bool ValidateSession(string sessionId, string userId);
    }
}
