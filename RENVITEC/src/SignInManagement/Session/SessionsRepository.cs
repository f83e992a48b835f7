/*
 * Stores UserSession objects as session entities in AuthStorageEf, using ComponentsModelMapper to
 * convert them on load and on add. Removing a session by object, not by id, also deletes the
 * owning user record once that user has no sessions left. CleanDeadSessionsAsync works on the
 * stored sets directly: it drops sessions that no longer have a live refresh token, then drops
 * users left without sessions.
 */
using SignInManagement.AuthStorage;
using SignInManagement.AuthStorage.Entities;
using DraroVia.Common.Data.Model.Mapper;
using UserManagement.DTO;

namespace SignInManagement.Session
{
    public class SessionsRepository : ISessionsRepository
    {
        private AuthStorageEf _authStorage;

        private ComponentsModelMapper _mapper;

        public SessionsRepository(AuthStorageEf authStorage, ComponentsModelMapper mapper)
        {
            _authStorage = authStorage;
            _mapper = mapper;
        }

        public IEnumerable<UserSession> GetSessions()
        {
            var sessions = _authStorage.LoadObjects<AuthStorage.Entities.Session>();

            return _mapper.MapItems<UserSession>(sessions, true);
        }

        public UserSession GetSessionById(string id)
        {
            var session = _authStorage.LoadObject<AuthStorage.Entities.Session>(id);

            return _mapper.Map<UserSession>(session);
        }

        public void Add(UserSession item)
        {
            var session = _mapper.Map<AuthStorage.Entities.Session>(item);

            _authStorage.SaveObject(session);
        }

        public void RemoveSession(string id)
        {
            _authStorage.RemoveObject<AuthStorage.Entities.Session>(id);
        }

        public void RemoveSession(UserSession session)
        {
            _authStorage.RemoveObject<AuthStorage.Entities.Session>(session.SessionUid);

            // Runs after the session removal, so the user is only deleted when none of its
            // sessions remain.
            TryRemoveUnusedUser(session.User.Id);
        }

        public async Task<int> CleanDeadSessionsAsync()
        {
            var now = DateTime.UtcNow;
            // A session survives only if some refresh token with its id expires strictly after
            // now. A session with no tokens, or whose latest token expires exactly at now, is
            // removed.
            var count = await _authStorage.RemoveAsync<AuthStorage.Entities.Session, string>((context, sessions) => sessions.Where(session =>
                !context.Set<RefreshTokenManagement.RefreshToken>().Any(token => token.SessionId == session.Uid && token.ExpirationTime > now)));
            // Runs second so users emptied by the first pass are included; its count is not added
            // to the returned value.
            await _authStorage.RemoveAsync<User, string>((context, users) => users.Where(user => !user.Sessions.Any()));
            return count;
        }

        private void TryRemoveUnusedUser(string userId)
        {
            var user = _authStorage.LoadObject<User>(userId);

            // A missing user, a null session collection and an empty one all lead to removal.
            if (user?.Sessions?.Any() != true)
            {
                _authStorage.RemoveObject<User>(userId);
            }
        }
    }
}
