namespace RoleBasedAccessControlProvider
{
    public enum RoleType
    {
        GlobalAdministrator,
        ConsoleUser,
        CylenoService
    }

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
