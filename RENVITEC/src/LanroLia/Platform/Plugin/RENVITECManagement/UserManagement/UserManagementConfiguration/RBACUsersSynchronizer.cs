using AccountProvidersManagement;
using DraroVia.Common.Log;
using RoleBasedAccessControlProvider;
using RoleBasedAccessControlProvider.Interfaces;
using UserManagement.DTO;
using RbacUser = RoleBasedAccessControlProvider.Models.User;

namespace LanroLia.Platform.Plugin.RENVITECManagement.UserManagement.UserManagementConfiguration
{
    /// <summary>
    /// Keeps RBAC in step with the accounts and the settings: registers the users the account systems add (listed members with
    /// their listed roles, others with the configured default roles), renames and unregisters them as their accounts change.
    /// </summary>
    internal class RBACUsersSynchronizer
    {
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly AccountsController _accountsController;
        private readonly IRBACProvider _rbacProvider;
        /// <summary>
        /// Keyed by origin system and name. A key may occur more than once, but only the first role
        /// list for it is used.
        /// </summary>
        private ILookup<(string OriginSystem, string Name), IEnumerable<RoleType>> _listedRoles;

        public RBACUsersSynchronizer(AccountsController accountsController, IRBACProvider rbacProvider)
        {
            _accountsController = accountsController;
            _rbacProvider = rbacProvider;
        }

        public void Start(IEnumerable<AccountPermissionsConfigurator> configurators, IEnumerable<RoleType> defaultRoles)
        {
            // Role names are parsed case-insensitively and only when the roles are enumerated. An
            // unknown name therefore fails inside TryRun for that user only.
            _listedRoles = configurators.SelectMany(configurator => configurator.GetPreconfiguredUserRoles().Select(member => (configurator.OriginSystem, member)))
                .ToLookup(p => (p.OriginSystem, p.member.Name), p => p.member.MemberOf.Select(r => Enum.Parse<RoleType>(r.Name, true)));

            // Registered members follow the list: listed ones get their listed roles again, preconfigured ones no longer listed are
            // removed (RBAC removes editable members only, so they are made editable first).
            foreach (var user in _rbacProvider.GetUsers().ToList())
            {
                // GetUsers is copied with ToList first because the loop unregisters users.
                var listedRoles = GetListedRoles(user);
                // Editable users that are not listed are left alone. Listed users get their listed
                // roles again and become non-editable. Non-editable users that are no longer
                // listed are made editable and then unregistered.
                if (listedRoles == null && user.IsEditable)
                    continue;

                TryRun(() =>
                {
                    _rbacProvider.UpdateUserProperties(new RbacUser(user.Id, user.Name, user.OriginSystem, listedRoles == null, user.AccessModifiersType),
                        listedRoles ?? user.RolesLinkedToUser.Select(p => p.Role));
                    if (listedRoles == null)
                        _rbacProvider.UnregisterUser(user);
                });
            }

            // Register skips members whose account is not found (null) and members already
            // registered.
            foreach (var listed in _listedRoles)
                TryRun(() => Register(_accountsController.GetUser(listed.Key.Name, listed.Key.OriginSystem), defaultRoles));

            // Each call of Start subscribes another set of these handlers.
            _accountsController.UserAdded += e => TryRun(() => Register(e.User, defaultRoles));
            _accountsController.UserRemoved += e => TryRun(() =>
            {
                if (IsRegistered(e.User))
                    _rbacProvider.UnregisterUser(e.User);
            });
            _accountsController.UserChanged += e => TryRun(() =>
            {
                // Only renames are applied. The stored user keeps its id, origin, editability and
                // roles, and takes the new name.
                if (e.OldName != null && IsRegistered(e.User))
                {
                    var user = _rbacProvider.GetUser(e.User);
                    _rbacProvider.UpdateUserProperties(new RbacUser(user.Id, e.User.Name, user.OriginSystem, user.IsEditable, user.AccessModifiersType),
                        user.RolesLinkedToUser.Select(p => p.Role));
                }
            });
        }

        /// <summary>
        /// Registers a new user: a listed member with its listed roles, not editable; any other user with the default roles.
        /// </summary>
        private void Register(IUserIdentity user, IEnumerable<RoleType> defaultRoles)
        {
            // Registration is identified by Id plus OriginSystem, not by name, so a second call
            // for the same user does nothing.
            if (user == null || IsRegistered(user))
                return;

            var listedRoles = GetListedRoles(user);
            _rbacProvider.RegisterUser(new RbacUser(user.Id, user.Name, user.OriginSystem, listedRoles == null, AccessModifiersType.Regular),
                (listedRoles ?? defaultRoles).ToList(), null);
        }

        private IEnumerable<RoleType> GetListedRoles(IUserIdentity user)
        {
            // A missing key gives an empty group, so FirstOrDefault returns null, meaning "not
            // listed".
            return _listedRoles[(user.OriginSystem, user.Name)].FirstOrDefault();
        }

        private bool IsRegistered(IUserIdentity user)
        {
            // Reads the full RBAC user list on every call.
            return _rbacProvider.GetUsers().Any(p => p.Id == user.Id && p.OriginSystem == user.OriginSystem);
        }

        private void TryRun(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The exception is only logged, so one failing user stops neither the loop nor
                // later events.
                _logger.Warn($"RBAC user synchronization failed: {e.Message}");
            }
        }
    }
}
