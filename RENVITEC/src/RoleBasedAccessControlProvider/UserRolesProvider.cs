/*
 * Specializes the member role store for users, keyed by MemberIdentity, with Member as the
 * identity type that gets added.
 */
using RoleBasedAccessControlProvider.Groups;
using RoleBasedAccessControlProvider.Models.Internal;
using RoleBasedAccessControlProvider.Stores;
using System.Collections.Generic;
using System.Linq;

namespace RoleBasedAccessControlProvider
{
    internal class UserRolesProvider : MemberRolesProvider<Member, MemberIdentity>
    {
        public UserRolesProvider(IUserRolesDataProvider dataProvider) : base(dataProvider)
        {

        }

        /// <summary>
        /// Unlike the base version, this copies the member's name, editability and modifier type
        /// and marks the entry as a user; IsHidden is still always false.
        /// </summary>
        protected override DtoMemberRole CreateMemberRoleData(Member memberIdentity, IEnumerable<RoleType> roles)
        {
            return new DtoMemberRole
            {
                InternalMemberId = memberIdentity.Id,
                Origin = memberIdentity.OriginSystem,
                MemberName = memberIdentity.Name,
                IsEditable = memberIdentity.IsEditable,
                IsHidden = false,
                Roles = roles ?? Enumerable.Empty<RoleType>(),
                Type = MemberType.User,
                ModifiersType = memberIdentity.AccessModifiersType
            };
        }

        /// <summary>
        /// A fixed identifier replaces the one the base class derives from the type name.
        /// </summary>
        protected override string GetDataUid()
        {
            return "UserRolesAccessData";
        }
    }
}
