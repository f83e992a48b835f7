using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RoleBasedAccessControlProvider
{
    /// <summary>
    /// DataContractSerializer does not run constructors, so these empty-string and empty-list
    /// defaults do not apply after deserialization; a member missing from the payload comes back
    /// null.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DtoMemberRole
    {
        /// <summary>
        /// Member type (user or group)
        /// </summary>
        [DataMember]
        public MemberType Type { get; set; }

        /// <summary>
        /// Is member hidden?
        /// </summary>
        [DataMember]
        public bool IsHidden { get; set; }

        /// <summary>
        /// Member identity internal identifier
        /// </summary>
        [DataMember]
        public string InternalMemberId { get; set; } = string.Empty;

        /// <summary>
        /// User display name
        /// </summary>
        [DataMember]
        public string MemberName { get; set; } = string.Empty;

        /// <summary>
        /// User roles
        /// </summary>
        [DataMember]
        public IEnumerable<RoleType> Roles { get; set; } = new List<RoleType>();

        /// <summary>
        /// User origin
        /// </summary>
        [DataMember]
        public string Origin { get; set; } = string.Empty;

        [DataMember]
        public bool IsEditable { get; set; }

        [DataMember]
        public AccessModifiersType ModifiersType { get; set; }

        /// <summary>
        /// Only new instances built in code start with an empty description.
        /// </summary>
        [DataMember]
        public string Description {  get; set; } = string.Empty;
    }
}
