/*
 * Holds a user's id, name, origin system and domain as read-only values set once at construction,
 * exposing them through IUserIdentity.
 */
using UserManagement.DTO;

namespace Authentication
{
    public class UserContext : IUserIdentity
    {
        public string Id { get; }
        public string Name { get; }
        public string OriginSystem { get; }
        public string Domain { get; }

        public UserContext(string id, string name, string originSystem, string domain)
        {
            OriginSystem = originSystem;
            Name = name;
            Id = id;
            Domain = domain;
        }

        /// <summary>
        /// Copies id, name and origin system from another identity but takes the domain separately;
        /// a null userIdentity throws NullReferenceException.
        /// </summary>
        public UserContext(IUserIdentity userIdentity, string domain)
            : this(userIdentity.Id, userIdentity.Name, userIdentity.OriginSystem, domain)
        {
        }
    }
}
