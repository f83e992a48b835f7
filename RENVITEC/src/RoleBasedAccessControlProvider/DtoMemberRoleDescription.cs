using System.Collections.Generic;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider
{
    /// <summary>
    /// Adds the roles that can be assigned and the actions offered; both start empty.
    /// </summary>
    internal class DtoMemberRoleDescription :DtoMemberRole //NOSONAR
    {
        /// <summary>
        /// List of roles to assign
        /// </summary>
        public IEnumerable<RoleType> AvailableRoles { get; set; } = new List<RoleType>();

        /// <summary>
        /// Available user actions
        /// </summary>
        public IEnumerable<MemberActionType> AvailableActions { get; set; } = new List<MemberActionType>();
    }
}
