/*
 * Holds the message templates for the access control's exceptions; their {0} and {1} placeholders
 * are filled with string.Format, as GroupActionValidator does with the action and the group name.
 */
namespace RoleBasedAccessControlProvider.LocalizationResources
{
    /// <summary>
    /// Error messages of the role-based access control.
    /// </summary>
    internal static class Error
    {
        internal const string ERR_MSG_ACCESS_MODE_NOT_SUPPORTED = "Access mode '{0}' is not supported.";
        internal const string ERR_MSG_ACCESS_ROLE_PERMISSION_CANNOT_BE_NULL = "Permissions of the access role are not configured.";
        internal const string ERR_MSG_MAX_TWO_ACCESS_MODE_SUPPORTED = "At most two access modes are supported.";
        internal const string ERR_MSG_MEMBER_ID_NOT_FOUND = "Member '{0}' was not found.";
        internal const string ERR_MSG_MEMBER_ROLE_CANNOT_BE_NULL = "Member role cannot be empty.";
        /// <summary>
        /// Argument 0 is the action and argument 1 the name; GroupActionValidator passes a group's
        /// name here.
        /// </summary>
        internal const string ERR_MSG_NOT_ALLOWED_USER_ACTION = "Action '{0}' is not allowed for user '{1}'.";
        internal const string ERR_MSG_NOT_SUPPORTED_ORIGIN = "Account system '{0}' is not supported.";
        internal const string ERR_MSG_RESOURCE_ALREADY_EXISTS = "Resource access rules are already registered.";
        /// <summary>
        /// The text shows {1} before {0}: argument 0 is still the plugin and argument 1 the
        /// command, whatever their order in the sentence.
        /// </summary>
        internal const string ERR_MSG_RESOURCE_DESCRIPTION_NOT_FOUND = "Access rules of command '{1}' of plugin '{0}' are not registered.";
        internal const string ERR_MSG_ROLE_NOT_SUPPORTED = "Role '{0}' is not supported.";
        internal const string ERR_MSG_USER_NOT_REGISTERED_IN_RBAC = "User '{0}' is not registered in the access control.";
    }
}
