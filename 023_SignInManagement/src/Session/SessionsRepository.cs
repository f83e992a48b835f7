using SignInManagement.AuthStorage;
using SignInManagement.AuthStorage.Entities;
using LanroLia.Common.Data.Model.Mapper;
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

            TryRemoveUnusedUser(session.User.Id);
        }

        private void TryRemoveUnusedUser(string userId)
        {
            var user = _authStorage.LoadObject<User>(userId);

            if (user?.Sessions?.Any() != true)
            {
                _authStorage.RemoveObject<User>(userId);
            }
        }
    }
}
