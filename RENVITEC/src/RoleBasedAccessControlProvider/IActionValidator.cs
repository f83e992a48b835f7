/*
 * Declares a single void check of whether an action may be performed on a member.
 */
using AccessControlProvider;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider
{
    public interface IActionValidator
    {
        void ValidateAction(DtoMemberRole member, MemberActionType action);
    }
}
