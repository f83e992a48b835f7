/*
 * Throws an InvalidOperationException when a group whose IsEditable is false is about to be edited
 * or removed, with the attempted action and the group's name in the message; editable groups pass
 * without effect.
 */
using RoleBasedAccessControlProvider.Models;

namespace RoleBasedAccessControlProvider.Groups
{
    /// <summary>
    /// Only editable groups may be edited or removed.
    /// </summary>
    public class GroupActionValidator : IGroupActionValidator
    {
        public void ValidateGroupEditing(IAccessGroup group) => ValidateEditable(group, MemberActionType.Edit);

        public void ValidateGroupRemoving(IAccessGroup group) => ValidateEditable(group, MemberActionType.Remove);

        private static void ValidateEditable(IAccessGroup group, MemberActionType action)
        {
            if (!group.IsEditable)
                throw new InvalidOperationException(string.Format(LocalizationResources.Error.ERR_MSG_NOT_ALLOWED_USER_ACTION, action, group.Name));
        }
    }
}
