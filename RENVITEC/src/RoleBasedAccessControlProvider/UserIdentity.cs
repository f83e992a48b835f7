/*
 * Identifies a user by internal id and origin system, along with a display name and an optional
 * external id; UserContext adds hidden and editable flags. Two identities are equal when Id and
 * OriginSystem match, whatever their names or external ids, which lets them serve as dictionary or
 * set keys.
 */
using Newtonsoft.Json;
using DraroVia.Utils;
using System.Runtime.Serialization;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider
{
    [DataContract]
    public class UserIdentity : IUserIdentity, IOverrideToString
    {
        [DataMember]
        public string Id { get; set; } = string.Empty;

        [DataMember]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        public string OriginSystem { get; set; } = string.Empty;

        [DataMember]
        public string ExternalId { get; set; } = string.Empty;

        [JsonConstructor]
        public UserIdentity(string externalId, string internalId, string name, string originType)
        {
            ExternalId = externalId;
            Id = internalId;
            Name = name;
            OriginSystem = originType;
        }
        /// <summary>
        /// ExternalId is left empty.
        /// </summary>
        public UserIdentity(string internalId, string name, string originType) : this(string.Empty, internalId, name, originType)
        {

        }

        public override bool Equals(object? obj)
        {
            if(!(obj is UserIdentity user))
            {
                return false;
            }

            // A UserContext compares equal to a plain UserIdentity with the same Id and
            // OriginSystem, and its flags are ignored.
            return (Id == user.Id) && (OriginSystem == user.OriginSystem);
        }

        public override int GetHashCode()
        {
            // Hashes the concatenated string, which stays consistent with Equals because equal
            // identities produce the same string.
            return (Id + OriginSystem).GetHashCode();
        }

        public override string ToString()
        {
            // Only the name is returned, so logging an identity shows the user name rather than
            // its ids.
            return Name;
        }
    }

    public class UserContext : UserIdentity
    {
        public bool IsHidden { get; }
        public bool IsEditable { get; }
        public UserContext(UserIdentity identity, bool isHidden, bool isEditable) : base(identity.ExternalId, identity.Id, identity.Name, identity.OriginSystem)
        {
            IsHidden = isHidden;
            IsEditable = isEditable;
        }

        public UserContext(string externalId, string internalId, string name, string originType, bool isHidden, bool isEditable) : base(externalId, internalId, name, originType)
        {
            IsHidden = isHidden;
            IsEditable = isEditable;
        }
    }
}
