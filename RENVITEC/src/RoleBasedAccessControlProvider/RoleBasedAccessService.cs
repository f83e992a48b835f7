/*
 * Implements role-based access control: users and groups are linked to roles, and each role maps
 * to resource permissions with read or write access modes, read from the permissions provider. For
 * every registered user, the service merges the permissions of the user's direct roles with those
 * of the roles of all the user's groups. It stores that merged set in the authorization service,
 * which answers per-user checks. The set is rebuilt when member roles, group membership or group
 * roles change, through handlers wired when the user-roles provider and groups manager are created
 * and through explicit calls after registration and updates. Commands are registered with
 * descriptors naming the resources they touch and whether they modify them. A role check requires
 * the matching access mode on every named resource, and edits or removals of users and groups pass
 * origin-specific rules providers or the group validator before any state changes.
 */
using AccessControlProvider;
using NLog;
using RoleBasedAccessControlProvider.CollectionExtensions;
using RoleBasedAccessControlProvider.Groups;
using RoleBasedAccessControlProvider.Interfaces;
using RoleBasedAccessControlProvider.Models;
using RoleBasedAccessControlProvider.Models.Internal;
using RoleBasedAccessControlProvider.Stores;
using DraroVia.Common.Log;
using DraroVia.Common.Storage;
using DraroVia.Utils;
using UserManagement.DTO;
using LocalizationResources = RoleBasedAccessControlProvider.LocalizationResources;

namespace RoleBasedAccessControlProvider
{
    /// <summary>
    /// Public operations convert caller identities into the internal member and group types and
    /// hand storage to the user-roles provider and groups manager. The authorization service holds
    /// the computed per-user permissions.
    /// </summary>
    internal class RoleBasedAccessService : IRBACProvider
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Role-to-permissions table fetched once in the constructor and reused afterwards. Every
        /// role lookup, permission merge and role conversion reads it, so a role missing here makes
        /// CreateAccessRole throw.
        /// </summary>
        private IEnumerable<DtoAccessPermissions> _accessPermissions;
        private IAccessPermissionsProvider _accessPermissionProvider;

        /// <summary>
        /// Per-origin validation providers; GetMemberRulesProviderByOrigin picks the first one
        /// whose OriginSystem matches case-insensitively.
        /// </summary>
        private IEnumerable<IAccountPermissionsRulesProvider> _memberRulesProviders;

        /// <summary>
        /// Holds the command descriptors registered through RegisterResourceAccessRules. It is
        /// shared with the authorization service, which receives it in the constructor.
        /// </summary>
        private CommandAccessRulesProvider _commandAccessRulesProvider;
        /// <summary>
        /// Keeps the merged permissions per user. It is filled for all users at construction and
        /// updated through UserRolesChangedHandler.
        /// </summary>
        private AuthorizationService _authorizationService;
        private UserRolesProvider _userRolesProvider;
        private GroupsManager _groupsManager;
        private IGroupActionValidator _groupActionValidator;

        /// <summary>
        /// Re-raised from the authorization service's own event, so subscribers see its permission
        /// changes without holding a reference to it.
        /// </summary>
        public event Action<PermissionsChangeEventArgs> PermissionsChanged;

        /// <summary>
        /// Creates access control service
        /// </summary>
        /// <param name="accessPermissionProvider">Provider for user role permissions</param>
        /// <param name="persistStorage">Storage for data needed for the service</param>
        /// <param name="memberRulesProviders">Providers for validation rules</param>
        /// <param name="groupActionValidator">Group action validator (e.g. edit/remove)//></param>
        public RoleBasedAccessService(IAccessPermissionsProvider accessPermissionProvider,
            IPersistStorage persistStorage,
            IEnumerable<IAccountPermissionsRulesProvider> memberRulesProviders,
            IGroupActionValidator groupActionValidator)
        {
            _accessPermissionProvider = accessPermissionProvider;
            _memberRulesProviders = memberRulesProviders;
            // The rules provider must exist before the authorization service, which takes it as a
            // constructor argument.
            _commandAccessRulesProvider = new CommandAccessRulesProvider();
            _authorizationService = new AuthorizationService(_commandAccessRulesProvider);
            _groupActionValidator = groupActionValidator;
            // Forwarding is attached before InitUserPermissionsInAuthorizationService saves
            // permissions, so any change event the service raises during startup already reaches
            // subscribers.
            _authorizationService.PermissionsChanged += args => PermissionsChanged?.Invoke(args);

            // Permissions must be loaded before the stores and the initial pass below, because
            // converting users and groups to access roles looks each role up in this table.
            _accessPermissions = _accessPermissionProvider.GetAccessPermissions();
            LogAccessPermissions(_accessPermissions);

            // Both stores are built before the initial pass. GetUsers reads members from the roles
            // provider, and building each user's roles and permissions queries the groups manager.
            _userRolesProvider = CreateUserRolesProvider(persistStorage);
            _groupsManager = CreateGroupsManager(persistStorage);

            InitUserPermissionsInAuthorizationService();
        }

        /// <summary>
        /// Initialization of the authorization service using the user rules.
        /// </summary>
        private void InitUserPermissionsInAuthorizationService()
        {
            _logger.Debug("Initialization of the user authorization service.");

            // GetUsers yields User objects with their roles resolved. Each is turned back into a
            // member identity so its direct and group roles can be merged into one permission set;
            // with no registered members, nothing is saved.
            foreach (var user in this.GetUsers())
            {
                var member = ConvertUserIdentityToMember(user);
                var userPermissions = GetUserPermissions(member);
                _authorizationService.SavePermissions(user, userPermissions);
            }

            _logger.Debug("Initialization of the user authorization service completed.");
        }

        #region IRBACProvider implementation

        #region Group management

        /// <summary>
        /// Gets the collection of all existing groups
        /// </summary>
        /// <returns>Collection of the groups</returns>
        public IEnumerable<IAccessGroup> GetGroups()
        {
            var groups = _groupsManager.GetGroups();
            // The projection is lazy. CreateAccessRole runs, and can throw for a role absent from
            // the permissions table, only when the caller enumerates the result or a group's
            // Roles.
            return groups.Select(group => CreateAccessGroup(group));
        }

        /// <summary>
        /// Gets the collection of user's groups
        /// </summary>
        /// <param name="user">User identity</param>
        /// <returns>Collection of the user's groups</returns>
        public IEnumerable<IAccessGroup> GetGroups(IUserIdentity user)
        {
            // Group membership is looked up with the caller's id, name and origin.
            var member = ConvertToUserIdentity(user);
            var groups = _groupsManager.GetUserGroups(member);
            return groups.Select(group => CreateAccessGroup(group));
        }

        /// <summary>
        /// Gets the linked to group roles
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <returns>Collection of the group's roles</returns>
        public IEnumerable<AccessRole> GetGroupRoles(string groupId)
        {
            // Each role is checked against the permissions table only when the result is
            // enumerated, and an unconfigured role throws at that point.
            return _groupsManager.GetRoles(groupId).Select(role => CreateAccessRole(role));
        }

        /// <summary>
        /// Creates editable group
        /// </summary>
        /// <param name="name">Group name</param>
        /// <param name="description">Group description</param>
        /// <param name="roles">Linked to group roles</param>
        public void CreateEditableGroup(string name, string description, IEnumerable<RoleType> roles)
        {
            // Same as CreateGroup with the editable flag forced to true. The roles are copied to a
            // list before being handed over, so a null roles sequence throws ArgumentNullException
            // from ToList.
            _groupsManager.CreateGroup(name, description, roles.ToList(), true);
        }

        /// <summary>
        /// Creates groups
        /// </summary>
        /// <param name="name">Group name</param>
        /// <param name="description">Group description</param>
        /// <param name="roles">Linked to group roles</param>
        /// <param name="isEditable">Is this group can be modifing?</param>
        public void CreateGroup(string name, string description, IEnumerable<RoleType> roles, bool isEditable)
        {
            _groupsManager.CreateGroup(name, description, roles.ToList(), isEditable);
        }
        
        /// <summary>
        /// Edits group (name and roles)
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <param name="newName">New group name. Pass null or empty string to save the previous name.</param>
        /// <param name="description">New group description. Pass null or empty string to save the previous description.</param>
        /// <param name="newRoles">Roles that need to be linked to the group</param>
        /// <param name="rolesToRemove">Roles that need to be unlinked from the group</param>
        public void EditGroup(string groupId, string newName, string description, IEnumerable<RoleType> newRoles,
                              IEnumerable<RoleType> rolesToRemove)
        {
            // Validation runs first, so a rejected edit changes neither the name, the description
            // nor the roles. Name and description, then roles, are applied in two separate calls
            // that are not rolled back together here.
            ValidateGroupEditing(groupId);
            _groupsManager.EditGroup(groupId, newName, description);
            ChangeGroupRoles(groupId, newRoles, rolesToRemove);
        }

        /// <summary>
        /// Removes group 
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        public void RemoveGroup(string groupId)
        {
            // The validator sees the group as an AccessGroup before removal; if validation throws,
            // RemoveGroup is never reached.
            ValidateGroupRemoving(groupId);
            _groupsManager.RemoveGroup(groupId);
        }

        /// <summary>
        /// Changes the linked to group roles
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <param name="newRoles">Roles that need to be linked to the group</param>
        /// <param name="rolesToRemove">Roles that need to be unlinked from the group</param>
        public void ChangeGroupRoles(string groupId, IEnumerable<RoleType> newRoles, IEnumerable<RoleType> rolesToRemove)
        {
            _groupsManager.ChangeGroupRoles(groupId, newRoles, rolesToRemove);
        }

        #endregion Group management

        #region Users management

        /// <summary>
        /// Gets the collection of all registered users
        /// </summary>
        /// <returns>Collection of the users</returns>
        public IEnumerable<User> GetUsers()
        {
             // Each member is converted with ConvertToUser, which resolves direct and group roles.
             // The Select is lazy, so that conversion reruns on every enumeration of the result.
             return _userRolesProvider.GetMembers().Select(p => ConvertToUser(p));
        }

        /// <summary>
        /// Gets user
        /// </summary>
        /// <param name="userIdentity">User identity</param>
        /// <returns>User</returns>
        public User GetUser(IUserIdentity userIdentity)
        {
            var member = ConvertUserIdentityToMember(userIdentity);
            var role = _userRolesProvider.GetMember(member);
            // An unregistered user produces a NullReferenceException with a localized message
            // rather than a null return, so callers such as GetUserRole never receive null from
            // here.
            if (role == null)
            {
                _logger.Warn($"User '{userIdentity.Name}' not registers in RBAC. [Id: {userIdentity.Id}, Origin: {userIdentity.OriginSystem}]");
                throw new NullReferenceException(string.Format(LocalizationResources.Error.ERR_MSG_USER_NOT_REGISTERED_IN_RBAC, userIdentity.Name));
            }

            return ConvertToUser(role);
        }

        /// <summary>
        /// Gets the collection of roles which are linked to the user
        /// </summary>
        /// <param name="user">User identity</param>
        /// <returns>Collection of the roles</returns>
        public IEnumerable<AccessRole> GetRolesLinkedToUser(IUserIdentity user)
        {
            var member = ConvertUserIdentityToMember(user);
            // Only roles linked directly to the member are returned; roles inherited through
            // groups are not included.
            return _userRolesProvider.GetRoles(member).Select(role => CreateAccessRole(role));
        }

        /// <summary>
        /// Gets all roles that have configured permissions
        /// </summary>
        /// <returns>Collection of the roles</returns>
        public IEnumerable<AccessRole> GetAllRoles()
        {
            // Yields one AccessRole per configured entry, each built by CreateAccessRole, which
            // uses the first entry found for that role.
            return _accessPermissions.Select(p => p.Role).Select(role => CreateAccessRole(role));
        }

        /// <summary>
        /// Gets all permissions of all roles
        /// </summary>
        /// <returns>Distinct permissions</returns>
        public IEnumerable<Permissions> GetPermissions()
        {
            return _accessPermissions.SelectMany(p => p.Permissions).Distinct();
        }

        /// <summary>
        /// Checks the user's rights to execute this command (with the characteristics of the request modify mode)
        /// </summary>
        /// <param name="user">User identity</param>
        /// <param name="resource">Resource identity</param>
        /// <returns>Rights of user</returns>
        public bool Authorize(IUserIdentity user, IResourceIdentity resource)
        {
            // The check runs against the cached per-user permissions held by the authorization
            // service, not against the roles table directly.
            _logger.Trace($"User authorization. [Username: '{user?.Name}', Command: '{resource.CommandName}', Resource: '{resource.ResourceName}']");
            return _authorizationService.CheckPermissions(user, resource);
        }

        /// <summary>
        /// Checks the user's rights to execute this command based on his role (ignoring the characteristics of the query modify mode) 
        /// </summary>
        /// <param name="userRole">User's role</param>
        /// <param name="resource">Resource identity</param>
        /// <returns>Rights of user</returns>
        public bool Authorize(string userRole, IResourceIdentity resource)
        {
            _logger.Trace($"User authorization by role. [User role: '{userRole}', Command: '{resource.CommandName}', Resource: '{resource.ResourceName}']");

            // Parsing ignores letter case, and Enum.TryParse also accepts numeric strings. A role
            // name that does not parse is denied rather than thrown.
            if (!Enum.TryParse(userRole, true, out RoleType role))
            {
                _logger.Warn($"User role '{userRole}' can not parse.");
                return false;
            }

            var accessPermissions = _accessPermissions.FirstOrDefault(p => p.Role == role);

            // The descriptor is fetched before the role's presence is checked. An unregistered
            // command throws ArgumentException from GetCommandDescription instead of returning
            // false.
            DtoCommandResourceDescription commandDescription = GetCommandDescription(resource.ResourceOwnerId, resource.CommandName);
            // A command that names no resources is open: it returns true for any role that parsed,
            // even one with no permissions entry.
            if (commandDescription?.ResourceNames == null || commandDescription.ResourceNames.Length == 0)
            {
                return true;
            }

            if (accessPermissions == null)
            {
                _logger.Warn($"User role '{role}' not found.");
                return false;
            }

            // For example, a command declaring resources A and B with RequestModifyMode true
            // passes only if the role has Write on both A and B.
            return AuthorizeResourceAccess(accessPermissions, commandDescription.ResourceNames,
                                           commandDescription.RequestModifyMode);
        }

        /// <summary>
        /// Gets the user's role.
        /// </summary>
        /// <param name="user">User identity</param>
        /// <returns>User's role</returns>
        public string GetUserRole(IUserIdentity user)
        {
            // Takes the first entry of AllRoles, which lists direct roles before group roles. A
            // user with no roles yields an empty string, and an unregistered user throws from
            // GetUser.
            return GetUser(user)?.AllRoles?.FirstOrDefault()?.Role.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Looks the descriptor up by plugin id (ResourceOwnerId) and command name. A missing
        /// descriptor is treated as an error, not as an open command.
        /// </summary>
        private DtoCommandResourceDescription GetCommandDescription(string pluginId, string commandName)
        {
            _logger.Trace($"Getting plugin description. [Plugin Id: '{pluginId}', Command: '{commandName}']");
            var description = _commandAccessRulesProvider.GetCommandResourceDescription(pluginId, commandName);

            if (description == null)
            {
                _logger.Warn($"Resource description not found. [Plugin: {pluginId}, command: {commandName}]");
                throw new ArgumentException(string.Format(LocalizationResources.Error.ERR_MSG_RESOURCE_DESCRIPTION_NOT_FOUND, pluginId, commandName));
            }

            return description;
        }

        private bool AuthorizeResourceAccess(DtoAccessPermissions role, string[] resourceNames, bool requestModifyMode)
        {
            _logger.Trace($"User role authorization. [User role: '{role}', Resource: '{StringUtil.JoinFilter(", ", resourceNames)}', Requested modify mode: {requestModifyMode}]");

            // Modify requests need Write and all other requests need Read. Modes are matched
            // exactly, so a role holding only Write is refused a read request, and a role holding
            // only Read is refused a write request.
            var requestedAccessMode = requestModifyMode ? AccessType.Write : AccessType.Read;

            var permissions = role.Permissions;
            if (AuthorizeMember(permissions, resourceNames, requestedAccessMode))
            {
                return true;
            }

            return false;
        }

        private bool AuthorizeMember(IEnumerable<Permissions> permissions, string[] resourceNames, AccessType requestedAccessMode)
        {
            // Every resource must be granted. All over an empty array would return true, but
            // Authorize already returns before reaching here when the list is empty.
            return resourceNames.All(resource => HasPermission(permissions, resource, requestedAccessMode));
        }

        private bool HasPermission(IEnumerable<Permissions> permissions, string resourceName, AccessType requestedAccessMode)
        {
            if (permissions == null)
            {
                return false;
            }

            // Resource names compare case-insensitively, and the requested mode must appear in
            // that permission's AccessModes. For example, a permission for "Reports" with modes
            // [Read] satisfies a Read on "reports" but not a Write.
            return permissions.Any(p => p.ResourceName.Equals(resourceName, StringComparison.InvariantCultureIgnoreCase)
                     && p.AccessModes.Any(mode => requestedAccessMode == mode));
        }

        /// <summary>
        /// Registers user into RBAC system by a specific role
        /// </summary>
        /// <param name="user">User identity</param>
        /// <param name="roles">Linked to user roles</param>
        /// <param name="groupIdsToInclude">Groups to add the user to</param>
        public void RegisterUser(User user, IEnumerable<RoleType> roles, IEnumerable<string> groupIdsToInclude)
        {
            _logger.Info($"Register user access rules. [UserName: {user.Name}, UserId: {user.Id}, Origin: {user.OriginSystem}]");
            // User carries the editability flag and the access-modifier type, so the full Member
            // is built here rather than a bare identity.
            var member = ConvertUserAvailabilityToMember(user);
            _userRolesProvider.AddMember(member, roles);
            // The permission set is pushed to the authorization service right after the member is
            // stored, before the group memberships below are added.
            UserRolesChangedHandler(member);
            IncludeUserToGroups(user, groupIdsToInclude);
        }

        /// <summary>
        /// Updates user properties
        /// </summary>
        /// <param name="user">User identity</param>
        /// <param name="roles">Linked to user roles</param>
        public void UpdateUserProperties(User user, IEnumerable<RoleType> roles)
        {
            _logger.Info($"Update user properties. [UserName: {user.Name}, UserId: {user.Id}, Origin: {user.OriginSystem}]");
            var member = ConvertUserAvailabilityToMember(user);
            // Registration is checked by matching both id and origin with ordinal string equality.
            // An unknown user throws before anything is stored.
            if(!_userRolesProvider.GetMembers().Any(p => member.Id == p.InternalMemberId && member.OriginSystem == p.Origin))
            {
                throw new NullReferenceException(string.Format(LocalizationResources.Error.ERR_MSG_USER_NOT_REGISTERED_IN_RBAC, user.Name));
            }

            _userRolesProvider.UpdateMember(member, roles);
            // Permissions are recomputed from the new direct roles together with the user's
            // current groups.
            UserRolesChangedHandler(member);
        }

        /// <summary>
        /// Unregisters user from RBAC system
        /// </summary>
        /// <param name="user">User identity</param>
        public void UnregisterUser(IUserIdentity user)
        {
            _logger.Info($"Unregister user access rules. [UserName: {user.Name}, UserId: {user.Id}, Origin: {user.OriginSystem}]");

            var identity = ConvertUserIdentityToMember(user);
            // Validation precedes removal, so a rejected unregister leaves both the stored member
            // and the cached permissions untouched.
            ValidateUnregisterUserAction(identity);
            _userRolesProvider.RemoveMember(identity);
            // Cached permissions are dropped after the member leaves the store, so authorization
            // no longer sees the old set.
            _authorizationService.RemovePermissions(user);

            _logger.Info($"Unregister user access rules completed. [UserName: {user.Name}, UserId: {user.Id}, Origin: {user.OriginSystem}]");
        }

        /// <summary>
        /// Changes user access properties
        /// </summary>
        /// <param name="editContext">Edit user context</param>
        public void ChangeUserAccess(IUserAccessEditContext editContext)
        {
            _logger.Info($"Change user access. [UserName: {editContext.User.Name}, UserId: {editContext.User.Id}, Origin: {editContext.User.OriginSystem}]");

            var identity = ConvertUserIdentityToMember(editContext.User);
            // Edit validation uses the same origin rules provider as unregistering, with
            // MemberActionType.Edit.
            ValidateChangeUserAccessAction(identity);

            // Roles are changed first, then groups are added and finally removed. Unlike
            // RegisterUser and UpdateUserProperties, this method does not call
            // UserRolesChangedHandler itself.
            _userRolesProvider.UpdateRoles(identity, editContext.RolesToInclude, editContext.RolesToExclude);
            // The member identity is reshaped into a UserIdentity because the group methods take
            // that type.
            var userMember = ConvertMemberToUser(identity);
            IncludeUserToGroups(userMember, editContext.GroupsToInclude);
            ExcludeUserFromGroups(userMember, editContext.GroupsToExclude);
        }

        #endregion Users management

        /// <summary>
        /// Registers commands descriptors of a plugin
        /// </summary>
        /// <param name="commandDescription">Commands descriptors required for security registration</param>
        public void RegisterResourceAccessRules(DtoCommandResourceDescription commandDescription)
        {
            _logger.Info($"Registering resource access rules. [Plugin Id: '{commandDescription.ResourceOwnerId}', Command name: '{commandDescription.CommandName}', Modify mode: {commandDescription.RequestModifyMode}]");
            // Descriptors are stored in the shared rules provider, where both Authorize overloads
            // look them up.
            _commandAccessRulesProvider.AddCommandResourceDescriptor(commandDescription);
            _logger.Info($"Registering resource access rules is completed. [Plugin Id: '{commandDescription.ResourceOwnerId}', Command name: '{commandDescription.CommandName}', Modify mode: {commandDescription.RequestModifyMode}]");
        }

        /// <summary>
        /// Register commands descriptors
        /// </summary>
        /// <param name="commandsDescriptions">Collection of commands description</param>
        public void RegisterResourceAccessRules(IEnumerable<DtoCommandResourceDescription> commandsDescriptions)
        {
            // Descriptors are registered one by one. An exception on one descriptor stops the loop
            // and leaves the earlier ones registered.
            foreach (var descr in commandsDescriptions)
            {
                RegisterResourceAccessRules(descr);
            }
        }

        #endregion IRBACProvider implementation

        /// <summary>
        /// Summarizes all permissions linked to group and to user directly of the user
        /// </summary>
        /// <param name="user">User identity</param>
        /// <returns>Collection of the permissions</returns>
        private IEnumerable<Permissions> GetUserPermissions(MemberIdentity user)
        {
            IEnumerable<RoleType> directRoles = _userRolesProvider.GetRoles(user);
            IEnumerable<RoleType> linkedToGroupsRoles = GetUserRolesLinkedToGroups(ConvertMemberToUser(user));

            // For example, direct roles [R1] and group roles [R1, R2] give R1 and R2 once each.
            // Their permission lists are then concatenated and merged per resource.
            IEnumerable<RoleType> commonRoles = directRoles.Union(linkedToGroupsRoles);
            IEnumerable<RoleType> uniqueUserRoles = GetUniqueRoles(commonRoles);

            // Roles absent from the permissions table contribute nothing here, unlike in
            // CreateAccessRole, which throws for them.
            var permissions = _accessPermissions
                             .Where(p => uniqueUserRoles.Contains(p.Role))
                             .SelectMany(p => p.Permissions);

            return UnionSamePermissions(permissions);
        }

        private IEnumerable<Permissions> UnionSamePermissions(IEnumerable<Permissions> permissions)
        {
            // Groups by ResourceName using the default case-sensitive string comparison and unions
            // the modes. For example, role A with Docs:[Read] and role B with Docs:[Write],
            // Logs:[Read] merge into Docs:[Read, Write] and Logs:[Read]. The result is lazy.
            return permissions.GroupBy(p => p.ResourceName)
                              .Select(
                                   p => new Permissions
                                   {
                                       ResourceName = p.Key, 
                                       AccessModes = p.SelectMany(permission => permission.AccessModes)
                                                      .GroupBy(mode => mode).Select(m => m.Key)
                                   });
        }

        private IEnumerable<RoleType> GetUniqueRoles(IEnumerable<RoleType> roles)
        {
            // Keeps the first occurrence of each role, in input order.
            return roles.GroupBy(p => p).Select(p => p.Key);
        }

        private IEnumerable<RoleType> GetUserRolesLinkedToGroups(UserIdentity userMember)
        {
            return _groupsManager.GetUserGroupsRoles(userMember);
        } 

        #region User rules changes handlers

        /// <summary>
        /// Recomputes the merged permission set for one member and overwrites that member's entry
        /// in the authorization service. It is called from registration, updates, the
        /// roles-provider event and group events.
        /// </summary>
        private void UserRolesChangedHandler(MemberIdentity userMember)
        {
            var userPermissions = GetUserPermissions(userMember);
            var userIdentity = ConvertMemberToUser(userMember);
            _authorizationService.SavePermissions(userIdentity, userPermissions);
        }

        #endregion User rules changes handlers

        #region Conversions

        private AccessRole CreateAccessRole(RoleType role)
        {
            // Throws when a role has no permissions entry. A configured role whose Permissions is
            // null becomes an empty list instead.
            var accessPermissions = _accessPermissions.FirstOrDefault(p => p.Role == role);
            if (accessPermissions == null)
            {
                _logger.Error("Access Role Permissions cannot be null.");
                throw new NullReferenceException(LocalizationResources.Error.ERR_MSG_ACCESS_ROLE_PERMISSION_CANNOT_BE_NULL);
            }

            var permissions = accessPermissions.Permissions ?? Enumerable.Empty<Permissions>();
            return new AccessRole
            {
                Role = accessPermissions.Role,
                Permissions = permissions
            };
        }

        private AccessGroup CreateAccessGroup(Group group)
        {
            // Roles are converted lazily, so an unconfigured role in the group throws only once
            // Roles is enumerated.
            var roles = group.Roles.Select(p => CreateAccessRole(p));
            return new AccessGroup(group.Id, group.Name, group.OriginSystem, group.IsEditable)
            {
                Roles = roles,
                Description = group.Description
            };
        }

        private Models.Internal.Member ConvertUserAvailabilityToMember(User user)
        {
            return new Models.Internal.Member(user.Id, user.Name, user.OriginSystem, user.IsEditable, user.AccessModifiersType);
        }

        private MemberIdentity ConvertUserIdentityToMember(IUserIdentity userIdentity)
        {
            return new MemberIdentity(userIdentity.Id, userIdentity.Name, userIdentity.OriginSystem);
        }

        private UserIdentity ConvertToUserIdentity(IUserIdentity userIdentity)
        {
            return new UserIdentity(userIdentity.Id, userIdentity.Name, userIdentity.OriginSystem);
        }

        private UserIdentity ConvertMemberToUser(MemberIdentity member)
        {
            return new UserIdentity(string.Empty, member.Id, member.Name, member.OriginSystem);
        }

        private UserRolesProvider CreateUserRolesProvider(IPersistStorage persistStorage)
        {
            var userRoleProvider = new UserRolesProvider(new UserRolesDataProvider(persistStorage));
            // Role changes reported by the provider trigger a recompute of that member's
            // permissions.
            userRoleProvider.MemberRolesChanged += UserRolesChangedHandler;
            return userRoleProvider;
        }

        private GroupsManager CreateGroupsManager(IPersistStorage persistStorage)
        {
            var groupsManager = new GroupsManager(new GroupsDataProviderJson(persistStorage));
            // Removal and change share one handler because both report the affected users through
            // the same GroupEventArgs.
            groupsManager.GroupRemoved += GroupChangedHandler;
            groupsManager.GroupChanged += GroupChangedHandler;
            return groupsManager;
        }

        #endregion Conversions

        #region Handlers

        private void GroupChangedHandler(GroupEventArgs groupEventData)
        {
            UserEventArgs usersData = groupEventData.UsersData;
            // Users added or removed always need a recompute, and when the group's roles changed,
            // all of its current users do too. For example, with roles changed, Users {u1, u2} and
            // Added {u3}, u1, u2 and u3 are recomputed.
            var changedUsers = usersData.AddedUsers.Union(usersData.RemovedUsers);
            if (groupEventData.RolesData.Changed)
            {
                changedUsers = changedUsers.Union(usersData.Users);
            }

            var userMembersWithRolesChanged = changedUsers.Select(p => ConvertUserIdentityToMember(p));
            HandleUsersRolesChanging(userMembersWithRolesChanged);
        }

        private void HandleUsersRolesChanging(IEnumerable<MemberIdentity> changedUsers)
        {
            foreach (var userMember in changedUsers)
            {
                UserRolesChangedHandler(userMember);
            }
        }

        #endregion Handlers

        /// <summary>
        /// Include a user to listed groups
        /// </summary>
        /// <param name="user">User identity</param>
        /// <param name="groups">Collection of group identifiers</param>
        private void IncludeUserToGroups(UserIdentity user, IEnumerable<string> groups)
        {
            // Logged before the null check; a null list then means no group changes.
            _logger.Info($"GroupsToInclude: {StringUtil.JoinFilter(", ", groups)}. User: {user.Name}, UserId: {user.Id}");

            if (groups == null)
            {
                return;
            }

            foreach (var group in groups)
            {
                // Groups are joined one at a time, so a failure partway leaves the earlier
                // memberships in place.
                _groupsManager.AddUserToGroup(group, user);
            }
        }

        /// <summary>
        /// Exclude a user from listed groups
        /// </summary>
        /// <param name="user">User identity</param>
        /// <param name="groups">Collection of the group identifiers</param>
        private void ExcludeUserFromGroups(UserIdentity user, IEnumerable<string> groups)
        {
            _logger.Info($"GroupsToExclude: {StringUtil.JoinFilter(", ", groups)}. User: {user.Name}, UserId: {user.Id}");

            if (groups == null)
            {
                return;
            }

            foreach (var group in groups)
            {
                _groupsManager.RemoveUserFromGroup(group, user);
            }
        }

        /// <summary>
        /// Gets member rules provider by origin system name
        /// </summary>
        /// <param name="originSystem">Origin system name</param>
        /// <returns>Member rules provider</returns>
        private IAccountPermissionsRulesProvider GetMemberRulesProviderByOrigin(string originSystem)
        {
            // Origin names compare case-insensitively, and the first matching provider wins; an
            // unsupported origin throws InvalidOperationException.
            var memberRulesProvider =
                _memberRulesProviders.FirstOrDefault(
                    p => p.OriginSystem.Equals(originSystem, StringComparison.InvariantCultureIgnoreCase));
            if (memberRulesProvider == null)
            {
                _logger.Warn($"Get member rules provider error. Not supported origin system: {originSystem}");
                throw new InvalidOperationException(string.Format(LocalizationResources.Error.ERR_MSG_NOT_SUPPORTED_ORIGIN, originSystem));
            }

            return memberRulesProvider;
        }

        private void ValidateUnregisterUserAction(MemberIdentity identity)
        {
            _logger.Info($"Unregister user command validation. [Name: {identity.Name}, Id: {identity.Id}, Origin: {identity.OriginSystem}]");

            var provider = GetMemberRulesProviderByOrigin(identity.OriginSystem);
            // GetMember can return null for an unknown identity, as the check in GetUser shows.
            // Whatever it returns is passed to the provider's validation unchanged.
            var currentUserMember = _userRolesProvider.GetMember(identity);
            provider.ValidateAction(currentUserMember, MemberActionType.Remove);

            _logger.Info($"Validation for unregister user command was successful. [Name: {identity.Name}, Id: {identity.Id}, Origin: {identity.OriginSystem}]");
        }

        private void ValidateChangeUserAccessAction(MemberIdentity identity)
        {
            _logger.Info($"Change user command validation. [Name: {identity.Name}, Id: {identity.Id}, Origin: {identity.OriginSystem}]");

            var provider = GetMemberRulesProviderByOrigin(identity.OriginSystem);
            var currentUserMember = _userRolesProvider.GetMember(identity);
            provider.ValidateAction(currentUserMember, MemberActionType.Edit);

            _logger.Info($"Validation for change user command was successful. [Name: {identity.Name}, Id: {identity.Id}, Origin: {identity.OriginSystem}]");
        }

        private void ValidateGroupEditing(string groupId)
        {
            _logger.Info($"Group edit command validation. [GroupId: {groupId}]");

            var group = _groupsManager.GetGroup(groupId);
            // The validator sees the group in its AccessGroup form, including its editability. Its
            // roles are not resolved at this point.
            var accessGroup = CreateAccessGroup(group);
            _groupActionValidator.ValidateGroupEditing(accessGroup);

            _logger.Info($"Validation for change group command was successful. [GroupId: {groupId}, GroupName: {group.Name}]");
        }

        private void ValidateGroupRemoving(string groupId)
        {
            _logger.Info($"Group remove command validation. [GroupId: {groupId}]");

            var group = _groupsManager.GetGroup(groupId);
            var accessGroup = CreateAccessGroup(group);
            _groupActionValidator.ValidateGroupRemoving(accessGroup);

            _logger.Info($"Validation for remove group command was successful. [GroupId: {groupId}, GroupName: {group.Name}]");
        }

        #region Conversions

        private IEnumerable<AccessRole> GetAllUserRoles(DtoMemberRole userMember)
        {
            // Group membership is queried again for every conversion, so converting many users
            // hits the groups manager once per user.
            var userIdentity = ConvertToUserIdentity(userMember);
            var accessGroups = GetGroups(userIdentity);
            var rolesLinkedToGroups = accessGroups.SelectMany(group => group.Roles);
            // Direct roles come first, deduplicated, followed by group roles not already present
            // under AccessRole's default equality.
            return userMember.Roles.Distinct().Select(p => CreateAccessRole(p)).Union(rolesLinkedToGroups);
        }

        private User ConvertToUser(DtoMemberRole memberRole)
        {
            // A null input throws a NullReferenceException with a localized message instead of
            // yielding a user.
            if (memberRole == null)
            {
                _logger.Warn("Member role parameter cannot be null.");
                throw new NullReferenceException(LocalizationResources.Error.ERR_MSG_MEMBER_ROLE_CANNOT_BE_NULL);
            }

            // RolesLinkedToUser holds only the direct roles, while AllRoles adds the roles
            // inherited through groups.
            return new User(memberRole.InternalMemberId, memberRole.MemberName, memberRole.Origin, memberRole.IsEditable, memberRole.ModifiersType)
            {
                RolesLinkedToUser = memberRole.Roles.Select(role => CreateAccessRole(role)),
                AllRoles = GetAllUserRoles(memberRole)
            };
        }

        private UserIdentity ConvertToUserIdentity(DtoMemberRole memberRole)
        {
            if (memberRole == null)
            {
                _logger.Warn("Member role parameter cannot be null.");
                throw new NullReferenceException(LocalizationResources.Error.ERR_MSG_MEMBER_ROLE_CANNOT_BE_NULL);
            }

            return new UserIdentity(memberRole.InternalMemberId, memberRole.MemberName, memberRole.Origin);
        }

        #endregion

        private void LogAccessPermissions(IEnumerable<DtoAccessPermissions> accessPermissions)
        {
            // Writes one line per role, listing its permissions, for diagnostics at startup.
            _logger.Info("Roles permissions: " + Environment.NewLine + string.Join(Environment.NewLine, 
                                                                      accessPermissions
                                                                      .Select(p => $"{p.Role}: {StringUtil.JoinFilter(", ", p.Permissions)}")));
        }
    }
}
