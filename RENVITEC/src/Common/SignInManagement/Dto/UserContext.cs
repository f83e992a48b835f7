/*
 * Immutable user identity with a role and host name attached. The second constructor takes Id,
 * Name and OriginSystem from an existing IUserIdentity and chains to the first, so every field is
 * set in one place.
 */
using UserManagement.DTO;

namespace Common.SignInManagement.Dto
{
    public class UserContext : IUserIdentity
    {
        public string Id { get; }

        public string Name { get; }

        public string OriginSystem { get; }

        public string Role { get; }

        public string HostName { get; }

        public UserContext(string id, string name, string origin, string role, string hostName)
        {
            Id = id;
            Name = name;
            OriginSystem = origin;
            Role = role;
            HostName = hostName;
        }

        /// <summary>
        /// A null user throws NullReferenceException here, before the chained constructor runs.
        /// </summary>
        public UserContext(IUserIdentity user, string role, string hostName)
            : this(user.Id, user.Name, user.OriginSystem, role, hostName)
        {

        }
    }
}
