/*
 * Defines the public access model: resource permissions, roles made of permissions, groups holding
 * roles, and registered users with their roles. Permissions is the one type with value equality;
 * the others are plain holders.
 */
namespace RoleBasedAccessControlProvider.Models
{
    /// <summary>
    /// Access modes granted on a resource.
    /// </summary>
    public class Permissions
    {
        public string ResourceName { get; set; } = string.Empty;
        public IEnumerable<AccessType> AccessModes { get; set; } = Enumerable.Empty<AccessType>();

        /// <summary>
        /// The resource name compares case-insensitively and the modes as sets, so "Cmd" with
        /// [Read, Write, Read] equals "cmd" with [Write, Read].
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Permissions other
                && string.Equals(ResourceName, other.ResourceName, StringComparison.InvariantCultureIgnoreCase)
                && AccessModes.ToHashSet().SetEquals(other.AccessModes);
        }

        public override int GetHashCode()
        {
            // Hashes only the lowercased name, so values that Equals treats as the same, whatever
            // the order of their modes, hash alike.
            return ResourceName.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            // Gives the name, a colon and the modes joined by "/", for example "Cmd:Read/Write".
            return $"{ResourceName}:{string.Join("/", AccessModes)}";
        }
    }

    public class AccessRole
    {
        public RoleType Role { get; set; }
        public IEnumerable<Permissions> Permissions { get; set; } = Enumerable.Empty<Permissions>();
    }

    public interface IAccessGroup
    {
        string Id { get; }
        string Name { get; }
        string OriginSystem { get; }
        bool IsEditable { get; }
        string Description { get; }
        IEnumerable<AccessRole> Roles { get; }
    }

    /// <summary>
    /// Id, Name, OriginSystem and IsEditable are fixed by the constructor; only Description and
    /// Roles can be filled in afterwards.
    /// </summary>
    public class AccessGroup : IAccessGroup
    {
        public AccessGroup(string id, string name, string originSystem, bool isEditable)
        {
            Id = id;
            Name = name;
            OriginSystem = originSystem;
            IsEditable = isEditable;
        }

        public string Id { get; }
        public string Name { get; }
        public string OriginSystem { get; }
        public bool IsEditable { get; }
        public string Description { get; set; }
        public IEnumerable<AccessRole> Roles { get; set; } = Enumerable.Empty<AccessRole>();
    }

    /// <summary>
    /// User registered in RBAC with its own and its groups' roles.
    /// </summary>
    public class User : UserIdentity
    {
        /// <summary>
        /// Builds on UserIdentity with editability and access modifiers fixed at construction; both
        /// role lists start empty and are filled in by the caller.
        /// </summary>
        public User(string id, string name, string originSystem, bool isEditable, AccessModifiersType accessModifiersType)
            : base(id, name, originSystem)
        {
            IsEditable = isEditable;
            AccessModifiersType = accessModifiersType;
        }

        public bool IsEditable { get; }
        public AccessModifiersType AccessModifiersType { get; }
        public IEnumerable<AccessRole> RolesLinkedToUser { get; set; } = Enumerable.Empty<AccessRole>();
        public IEnumerable<AccessRole> AllRoles { get; set; } = Enumerable.Empty<AccessRole>();
    }
}
