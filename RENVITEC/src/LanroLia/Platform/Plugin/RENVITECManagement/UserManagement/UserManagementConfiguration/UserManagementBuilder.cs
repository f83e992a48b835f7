/*
 * Wires up user management at startup: an AccountsController over the system and vCenter account
 * providers, one permissions configurator per origin that reads the app configuration, and the
 * RBAC provider built from those configurators. Before returning, it starts an
 * RBACUsersSynchronizer with the same configurators and with the default roles from configuration,
 * so the controller it returns already has the synchronizer's event handlers attached.
 */
using AccountProvider;
using AccountProvider.System;
using AccountProvider.vCenter;
using AccountProvidersManagement;
using DraroVia.Common.Storage;
using Microsoft.Extensions.Configuration;
using RoleBasedAccessControlProvider;
using RoleBasedAccessControlProvider.Factory;
using RoleBasedAccessControlProvider.Groups;
using RoleBasedAccessControlProvider.Interfaces;
using RoleBasedAccessControlProvider.PermissionConfigProvider;

namespace LanroLia.Platform.Plugin.RENVITECManagement.UserManagement.UserManagementConfiguration
{
    /// <summary>
    /// Builds the account management (system and vCenter accounts) and the role-based access control.
    /// </summary>
    public class UserManagementBuilder
    {
        private const string DefaultRolesKey = "UsersPermission:DefaultRoles";

        /// <summary>
        /// The constructor is private, so instances come only from CreateInstance.
        /// </summary>
        private UserManagementBuilder(AccountsController accountsController, IRBACProvider accessControlProvider)
        {
            AccountsController = accountsController;
            AccessControlProvider = accessControlProvider;
        }

        public AccountsController AccountsController { get; }

        public IRBACProvider AccessControlProvider { get; }

        public static UserManagementBuilder CreateInstance(IConfigurationRoot appConfig, IPersistStorage persistStorage, IHostDataProvider hostDataProvider)
        {
            var accountsController = new AccountsController(
                new SystemAccountProviderFactory(hostDataProvider).Create(),
                new VCenterAccountProvider(appConfig));
            // The configurators follow the order of the origins listed here: system accounts
            // first, then vCenter.
            var configurators = new[] { AccountProvider.System.AccountProviderDescriptor.OriginSystem, AccountProvider.vCenter.AccountProviderDescriptor.OriginSystem }
                .Select(origin => new AccountPermissionsConfigurator(new AppConfigAccountPermissionsProvider(appConfig, origin), new OriginUserDataProvider(origin)))
                .ToList();
            var accessControlProvider = new RBACProviderFactory(appConfig, persistStorage, configurators, new GroupActionValidator()).Create();

            // Each entry under UsersPermission:DefaultRoles is parsed as a RoleType, ignoring
            // case; an unknown name throws ArgumentException and creation fails.
            new RBACUsersSynchronizer(accountsController, accessControlProvider).Start(configurators,
                appConfig.GetSection(DefaultRolesKey).GetChildren().Select(p => Enum.Parse<RoleType>(p.Value, true)).ToList());

            return new UserManagementBuilder(accountsController, accessControlProvider);
        }
    }
}
