/*
 * Defines the member key whose equality uses only Id and OriginSystem, so it can key dictionaries
 * such as the one UserRolesDataProvider builds. Member adds editability and access modifiers
 * without changing that equality.
 */
namespace RoleBasedAccessControlProvider
{
    /// <summary>
    /// RBAC member key: the internal id within its origin system.
    /// </summary>
    public class MemberIdentity
    {
        public MemberIdentity(string id, string name, string originSystem)
        {
            Id = id;
            Name = name;
            OriginSystem = originSystem;
        }

        public string Id { get; }
        public string Name { get; }
        public string OriginSystem { get; }

        /// <summary>
        /// Name is ignored: ("7", "Ann", "X") equals ("7", "Anna", "X"), but ("7", "Ann", "Y") does
        /// not equal either.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MemberIdentity member && member.Id == Id && member.OriginSystem == OriginSystem;
        }

        public override int GetHashCode()
        {
            // Hashes exactly the two fields Equals compares, so equal keys always land in the same
            // hash bucket.
            return HashCode.Combine(Id, OriginSystem);
        }

        public override string ToString()
        {
            return $"{Name} ({Id}, {OriginSystem})";
        }
    }
}

namespace RoleBasedAccessControlProvider.Models.Internal
{
    /// <summary>
    /// Inherits the base equality, so two Members differing only in IsEditable or
    /// AccessModifiersType compare equal.
    /// </summary>
    internal class Member : MemberIdentity
    {
        public Member(string id, string name, string originSystem, bool isEditable, AccessModifiersType accessModifiersType)
            : base(id, name, originSystem)
        {
            IsEditable = isEditable;
            AccessModifiersType = accessModifiersType;
        }

        public bool IsEditable { get; }
        public AccessModifiersType AccessModifiersType { get; }
    }
}
