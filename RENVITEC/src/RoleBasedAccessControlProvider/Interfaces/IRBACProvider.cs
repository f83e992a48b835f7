/*
 * Declares the contracts of the role-based access control: a provider facade that adds group,
 * user, role and permission operations to authorization and permission configuration, plus small
 * interfaces for per-origin member rules, available roles and actions, preconfigured members,
 * group action checks, user access edits and permission change notice. Only signatures are
 * declared here.
 */
using AccessControlProvider;
using RoleBasedAccessControlProvider.Models;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider.Interfaces
{
    /// <summary>
    /// Role-based access control: roles, groups, registered users and command access rules.
    /// </summary>
    public interface IRBACProvider : IAuthorization, IPermissionsConfigurator
    {
        /// <summary>
        /// Raised with PermissionsChangeEventArgs; IUserPermissionsProvider declares the same
        /// event, so a source of changes can be exposed on its own.
        /// </summary>
        event Action<PermissionsChangeEventArgs> PermissionsChanged;

        IEnumerable<IAccessGroup> GetGroups();
        IEnumerable<IAccessGroup> GetGroups(IUserIdentity user);
        IEnumerable<AccessRole> GetGroupRoles(string groupId);
        void CreateEditableGroup(string name, string description, IEnumerable<RoleType> roles);
        /// <summary>
        /// The isEditable flag decides later edits: GroupActionValidator rejects editing or
        /// removing a group whose IsEditable is false.
        /// </summary>
        void CreateGroup(string name, string description, IEnumerable<RoleType> roles, bool isEditable);
        /// <summary>
        /// Takes role additions and removals with the same shape as ChangeGroupRoles, next to the
        /// new name and description.
        /// </summary>
        void EditGroup(string groupId, string newName, string description, IEnumerable<RoleType> newRoles, IEnumerable<RoleType> rolesToRemove);
        void RemoveGroup(string groupId);
        void ChangeGroupRoles(string groupId, IEnumerable<RoleType> newRoles, IEnumerable<RoleType> rolesToRemove);

        IEnumerable<User> GetUsers();
        User GetUser(IUserIdentity userIdentity);
        IEnumerable<AccessRole> GetRolesLinkedToUser(IUserIdentity user);
        IEnumerable<AccessRole> GetAllRoles();
        IEnumerable<Permissions> GetPermissions();
        void RegisterUser(User user, IEnumerable<RoleType> roles, IEnumerable<string> groupIdsToInclude);
        void UpdateUserProperties(User user, IEnumerable<RoleType> roles);
        void UnregisterUser(IUserIdentity user);
        void ChangeUserAccess(IUserAccessEditContext editContext);
    }
}

namespace RoleBasedAccessControlProvider
{
    internal interface IAccessPermissionsProvider
    {
        IEnumerable<DtoAccessPermissions> GetAccessPermissions();
    }

    /// <summary>
    /// Rules of one origin system for the actions on its members.
    /// </summary>
    public interface IAccountPermissionsRulesProvider
    {
        /// <summary>
        /// Names the account system whose members these rules cover, as carried in a member's
        /// OriginSystem.
        /// </summary>
        string OriginSystem { get; }

        void ValidateAction(DtoMemberRole memberRole, MemberActionType action);
    }

    public interface IAccountPermissionsConfigurator : IAccountPermissionsRulesProvider
    {
        IEnumerable<RoleType> GetAvailableRoles(DtoMemberRole memberRole);

        IEnumerable<MemberActionType> GetAvailableActions(DtoMemberRole memberRole);
    }

    public interface IPreconfiguredAccountPermissionsProvider
    {
        IEnumerable<MemberInfo> GetPreconfiguredUserRoles();
    }

    /// <summary>
    /// GroupActionValidator implements this by throwing for non-editable groups and doing nothing
    /// otherwise.
    /// </summary>
    public interface IGroupActionValidator
    {
        void ValidateGroupEditing(Models.IAccessGroup group);

        void ValidateGroupRemoving(Models.IAccessGroup group);
    }

    /// <summary>
    /// One edit request for one user: roles and group ids to add and to take away, applied together
    /// by ChangeUserAccess.
    /// </summary>
    public interface IUserAccessEditContext
    {
        IUserIdentity User { get; }
        IEnumerable<RoleType> RolesToInclude { get; }
        IEnumerable<RoleType> RolesToExclude { get; }
        IEnumerable<string> GroupsToInclude { get; }
        IEnumerable<string> GroupsToExclude { get; }
    }

    public interface IUserPermissionsProvider
    {
        event Action<PermissionsChangeEventArgs> PermissionsChanged;
    }

    /// <summary>
    /// Users of one origin system.
    /// </summary>
    public interface IUserDataProvider
    {
        string OriginSystem { get; }
    }
}

namespace RoleBasedAccessControlProvider.PermissionConfigProvider
{
    /// <summary>
    /// Members whose permissions are configured in advance.
    /// </summary>
    public interface IAccountPermissionsProvider
    {
        IEnumerable<MemberInfo> GetUsersPermissions();
    }
}
