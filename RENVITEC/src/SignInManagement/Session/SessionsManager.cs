/*
 * Manages the user session lifecycle on top of an ISessionsRepository: it creates sessions, looks
 * them up by id, user or claim, removes them, and checks whether a session id is still known.
 * Apart from the Sessions property and the early argument guards, repository work runs inside one
 * lock on a private object, so calls through the same instance are serialized. Bulk removals first
 * select matching sessions from the full list and materialize them. They then remove the sessions
 * one at a time and log a summary only when at least one was removed.
 */
using NLog;
using DraroVia.Common.Log;
using System.Security.Claims;
using Common.SignInManagement.Dto;
using UserManagement.DTO;

namespace SignInManagement.Session
{
    public class SessionsManager
    {
        private readonly ISessionsRepository _usersSessions;

        /// <summary>
        /// Reads straight from the repository without taking the lock.
        /// </summary>
        public IEnumerable<UserSession> Sessions => _usersSessions.GetSessions();

        private readonly object _syncObj = new object();

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public SessionsManager(ISessionsRepository usersSessions)
        {
            _usersSessions = usersSessions;
        }

        public UserSession CreateNewSession(UserContext user, string authenticationMethod, Claim[] claims)
        {
            // The constructor assigns a fresh Guid id and a UTC ValidFrom; only the repository
            // call needs the lock.
            var newSession = new UserSession(user, authenticationMethod, claims);

            lock (_syncObj)
            {
                _usersSessions.Add(newSession);
            }

            return newSession;
        }

        public void RemoveSession(string sessionId)
        {
            lock (_syncObj)
            {
                _usersSessions.RemoveSession(sessionId);

                _logger.Info($"User session data [sid: '{sessionId}'] is removed.");
            }
        }

        public void RemoveSessionByUserId(IUserIdentity user)
        {
            lock (_syncObj)
            {
                // The matching sessions are removed by id through the string overload, which in
                // SessionsRepository does not delete the user record, unlike the UserSession
                // overload used by the claim and multi-user removals.
                List<UserSession> userSessions = _usersSessions.GetSessions().Where(s => s.User.Equals(user)).ToList();

                userSessions.ForEach(session => { _usersSessions.RemoveSession(session.SessionUid); });

                if (userSessions.Count > 0)
                {
                    _logger.Info($"User session data [userId: '{user.Id}'] is removed.");
                }
            }
        }

        public List<UserSession> RemoveSessionsByClaim(string claimType, string claimValue)
        {
            lock (_syncObj)
            {
                _logger.Info($"Remove sessions by claim. [Type: {claimType}, Value: {claimValue}]");

                // Sessions with null Claims never match; a session matches when a single claim
                // equals both the type and the value.
                var sessions = _usersSessions.GetSessions().Where(s => s.Claims?.Any(p => p.Type == claimType && p.Value == claimValue) == true).ToList();

                foreach (var session in sessions)
                {
                    // With SessionsRepository this overload also deletes the user record once that
                    // user has no sessions left.
                    _usersSessions.RemoveSession(session);

                    _logger.Debug($"User sessoin was removed. [SessionId: {session.SessionUid}, Username: {session.User.Name}]");
                }

                if (sessions.Count > 0)
                {
                    _logger.Info($"User sessions data is removed. [Removed number: {sessions.Count}]");
                }

                // The list of removed sessions is returned, empty when nothing matched.
                return sessions;
            }
        }

        public void RemoveSessionByUserIds(IEnumerable<IUserIdentity> users)
        {
            // A null or empty input returns before taking the lock or reading any sessions.
            if (users == null || !users.Any())
            {
                return;
            }

            lock (_syncObj)
            {
                // users is enumerated again for every session and once more for the log message,
                // so a lazily built sequence is evaluated several times.
                List<UserSession> userSessions = _usersSessions.GetSessions().Where(s => users.Any(i => i.Equals(s.User))).ToList();

                // The method group binds to RemoveSession(UserSession), so the user cleanup in
                // that overload applies here.
                userSessions.ForEach(_usersSessions.RemoveSession);

                if (userSessions.Count > 0)
                {
                    _logger.Info($"Users session data [userIds: '{string.Join(", ", users.Select(p => p.Id))}'] are removed.");
                }
            }
        }

        public List<UserSession> FindSessionsByUserUid(IUserIdentity user)
        {
            if (user == null)
            {
                // A null user yields an empty list rather than null.
                return new List<UserSession>();
            }

            lock (_syncObj)
            {
                return _usersSessions.GetSessions().Where(p => p.User.Equals(user))?.ToList() ?? new List<UserSession>();
            }
        }

        public UserSession FindUserSession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                // A null or empty id returns null without querying the repository.
                return null;
            }

            lock (_syncObj)
            {
                return _usersSessions.GetSessionById(sessionId);
            }
        }

        public List<UserSession> GetAllUserSessions()
        {
            lock (_syncObj)
            {
                return _usersSessions.GetSessions().ToList();
            }
        }

        public bool ValidateUserSession(string sessionId, string username)
        {
            if (string.IsNullOrEmpty(sessionId) || string.IsNullOrEmpty(username))
            {
                return false;
            }

            lock (_syncObj)
            {
                // Names are compared with ordinal ==, so "Alice" does not match "alice"; an
                // unknown id gives null, which never equals the non-empty username, so the result
                // is false.
                return _usersSessions.GetSessionById(sessionId)?.User.Name == username;
            }
        }

        public bool ValidateUserSession(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                return false;
            }

            lock (_syncObj)
            {
                // Only checks that the session exists; the user and the age of the session are not
                // examined.
                return _usersSessions.GetSessionById(sessionId) != null;
            }
        }
    }
}
