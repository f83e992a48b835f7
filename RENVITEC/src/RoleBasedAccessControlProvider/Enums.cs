/*
 * Declares the member kinds, member actions and access-modifier kinds of access control.
 */
namespace RoleBasedAccessControlProvider
{
    public enum MemberType
    {
        User,
        Group
    }

    public enum MemberActionType
    {
        Edit,
        Remove
    }

    public enum AccessModifiersType
    {
        Regular,
        Internal,
        VCenter
    }
}
