/*
 * Holds a read-only session record: a session id, the owning user id, a UTC creation time and a
 * lifetime in minutes. One constructor generates a new GUID as the session id; the other accepts
 * an existing id.
 */
using System;

namespace DraroVia.Common.Authentication.SessionManagement
{
    public class UserSession
    {
        public readonly String SessionUid;

        public readonly String UserUid;

        private double _sessionTimeInMinutes = 0;

        public readonly DateTime CreationTime = DateTime.UtcNow;

        public UserSession(String userUid, double? validTime = 0)
        {
            SessionUid = Guid.NewGuid().ToString();
            UserUid = userUid;
            // A null lifetime becomes 0, the same as the default argument.
            _sessionTimeInMinutes = validTime ?? 0;
        }

        public UserSession(String sessionUid, String userUid, double? validTime = 0)
        {
            SessionUid = sessionUid;
            UserUid = userUid;
            _sessionTimeInMinutes = validTime ?? 0;
        }

        public double ValidTimeInMinutes => _sessionTimeInMinutes;

    }
}
