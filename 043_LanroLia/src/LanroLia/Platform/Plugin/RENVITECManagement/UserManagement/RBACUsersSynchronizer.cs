using AccountProvidersManagement;
using DraroVia.Common.Log;
using RoleBasedAccessControlProvider;
using RoleBasedAccessControlProvider.Interfaces;
using UserManagement.DTO;
using RbacUser = RoleBasedAccessControlProvider.Models.User;

namespace LanroLia.Platform.Plugin.RENVITECManagement.UserManagement.UserManagementConfiguration
{
    /// <summary>
    /// Keeps RBAC in step with the accounts: registers the preconfigured members and the users the account systems add
    /// (with the configured default roles), renames and unregisters them as their accounts change.
    /// </summary>
    internal class RBACUsersSynchronizer
    {
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly AccountsController _accountsController;
        private readonly IRBACProvider _rbacProvider;

        public RBACUsersSynchronizer(AccountsController accountsController, IRBACProvider rbacProvider)
        {
            _accountsController = accountsController;
            _rbacProvider = rbacProvider;
        }

        public void Start(IEnumerable<AccountPermissionsConfigurator> configurators, IEnumerable<RoleType> defaultRoles)
        {
            foreach (var configurator in configurators)
                foreach (var member in configurator.GetPreconfiguredUserRoles())
                    TryRun(() => Register(_accountsController.GetUser(member.Name, configurator.OriginSystem), false,
                        member.MemberOf.Select(p => Enum.Parse<RoleType>(p.Name, true))));

            _accountsController.UserAdded += e => TryRun(() => Register(e.User, true, defaultRoles));
            _accountsController.UserRemoved += e => TryRun(() =>
            {
                if (IsRegistered(e.User))
                    _rbacProvider.UnregisterUser(e.User);
            });
            _accountsController.UserChanged += e => TryRun(() =>
            {
                if (e.OldName != null && IsRegistered(e.User))
                {
                    var user = _rbacProvider.GetUser(e.User);
                    _rbacProvider.UpdateUserProperties(new RbacUser(user.Id, e.User.Name, user.OriginSystem, user.IsEditable, user.AccessModifiersType),
                        user.RolesLinkedToUser.Select(p => p.Role));
                }
            });
        }

        private void Register(IUserIdentity user, bool isEditable, IEnumerable<RoleType> roles)
        {
            if (user == null || IsRegistered(user))
                return;

            _rbacProvider.RegisterUser(new RbacUser(user.Id, user.Name, user.OriginSystem, isEditable, AccessModifiersType.Regular), roles.ToList(), null);
        }

        private bool IsRegistered(IUserIdentity user)
        {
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
                _logger.Warn($"RBAC user synchronization failed: {e.Message}");
            }
        }
    }
}
