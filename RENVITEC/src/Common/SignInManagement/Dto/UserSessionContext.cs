/*
 * Adds a session id to the user context. Each constructor hands identity, role and host to the
 * matching base constructor and stores only the session id itself.
 */
using UserManagement.DTO;

namespace Common.SignInManagement.Dto
{
    public class UserSessionContext : UserContext
    {
        public string SessionId { get; }

        public UserSessionContext(
            string id, 
            string name, 
            string origin, 
            string role, 
            string hostName,
            string sessionId) 
            : base(id, name, origin, role, hostName)
        {
            SessionId = sessionId;
        }

        public UserSessionContext(IUserIdentity user, string role, string hostName, string sessionId)
            : base(user, role, hostName)
        {
            SessionId = sessionId;
        }
    }
}
