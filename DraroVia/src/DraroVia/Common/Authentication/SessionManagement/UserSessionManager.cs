/*
 * Keeps user sessions in an in-memory list guarded by one lock, so sessions exist only for the
 * lifetime of this instance. A session is added per login. Sessions can be looked up or validated
 * by session id and user id, and removed singly by session id or all at once for a user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.Authentication.Token;
using NLog;
using DraroVia.Common.Log;


namespace DraroVia.Common.Authentication.SessionManagement
{
    public class UserSessionManager : IUserSessionManager
    {
        #region Public members
        /// <summary>
        /// Each call adds a new session even if the user already has one, so one user can hold
        /// several sessions at once.
        /// </summary>
        public UserSession CreateNewSession(string userId)
        {
            UserSession session = new UserSession(userId);

            lock (_syncObj)
            {
                _usersSessions.Add(session);
            }

            return session;
        }

        public void RemoveSession(string sessionId)
        {
            lock (_syncObj)
            {
                // Only the first session with a matching id is removed.
                int sessionIx = _usersSessions.FindIndex(p => p.SessionUid.Equals(sessionId));
                if (sessionIx >= 0 && sessionIx < _usersSessions.Count)
                {
                    _usersSessions.RemoveAt(sessionIx);
                    _logger.Info($"User session has been removed [SID:'{sessionId}']");
                }
            }
        }

        public void RemoveUserSessions(string userUid)
        {
            lock (_syncObj)
            {
                if (_usersSessions.Count == 0)
                    return;

                // Removes every session of that user, for example all of a user's parallel logins
                // at once.
                var removedCnt = _usersSessions.RemoveAll(p => p.UserUid.Equals(userUid));
                if (removedCnt > 0)
                {
                    _logger.Info($"User sessions have been removed [UserID: '{userUid}', Count: {removedCnt}]");
                }
            }
        }

        public List<UserSession> FindUserSessions(string userUid)
        {
            lock (_syncObj)
            {
                // Returns a copy, so callers can enumerate it outside the lock.
                return _usersSessions.Where(p => p.UserUid.Equals(userUid)).ToList();
            }
        }

        public UserSession FindSession(string sessionId)
        {
            // A null or empty id returns null without taking the lock.
            if (String.IsNullOrEmpty(sessionId)) return null;

            lock (_syncObj)
            {
                return _usersSessions.FirstOrDefault(p => p.SessionUid.Equals(sessionId));
            }
        }

        public bool ValidateSession(string sessionId, string userId)
        {
            if (String.IsNullOrEmpty(sessionId) || String.IsNullOrEmpty(userId)) return false;

            lock (_syncObj)
            {
                // One session must match both ids, so a valid session id paired with another
                // user's id fails.
                return _usersSessions.Any(p => p.SessionUid.Equals(sessionId) && p.UserUid.Equals(userId));
            }
        }
        #endregion Public members

        #region Private members
        private readonly object _syncObj = new object();
        private List<UserSession> _usersSessions = new List<UserSession>();
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        #endregion Private members
    }



}
