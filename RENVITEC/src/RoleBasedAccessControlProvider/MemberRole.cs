/*
 * Holds one role together with a member's identifiers, display name, origin, connection address,
 * type and hidden or disabled flags. String properties start empty, and Origin is typed as
 * OriginType here rather than as the plain string DtoMemberRole uses.
 */
using AccessControlProvider;
using System;
using System.Security.Principal;

namespace RoleBasedAccessControlProvider
{
    internal class MemberRole //NOSONAR
    {
        public RoleType Role { get; set; }

        public string OriginalMemberId { get; set; } = string.Empty;

        public string InternalMemberId { get; set; } = string.Empty;

        public string MemberName { get; set; } = string.Empty;

        public OriginType Origin { get; set; }

        public string OriginConnectionAddress { get; set; } = string.Empty;

        public MemberType Type {  get; set; }

        public bool IsHidden { get; set; }

        public bool IsDisabled { get; set; }
    }
}
