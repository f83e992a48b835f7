/*
 * Configures account permissions for one account system by passing a permissions provider and a
 * user-data provider to AccountPermissionsConfiguratorBase. OriginUserDataProvider is a user-data
 * provider that records only the name of its origin system.
 */
using RoleBasedAccessControlProvider.PermissionConfigProvider;

namespace RoleBasedAccessControlProvider
{
    /// <summary>
    /// Edit rules and preconfigured members of one account system.
    /// </summary>
    public class AccountPermissionsConfigurator : AccountPermissionsConfiguratorBase
    {
        /// <summary>
        /// Adds nothing to the base class. Both providers go straight to the base constructor.
        /// </summary>
        public AccountPermissionsConfigurator(IAccountPermissionsProvider permissionsConfigProvider, IUserDataProvider userDataProvider)
            : base(permissionsConfigProvider, userDataProvider)
        {
        }
    }

    public class OriginUserDataProvider : IUserDataProvider
    {
        public OriginUserDataProvider(string originSystem)
        {
            OriginSystem = originSystem;
        }

        /// <summary>
        /// Set once in the constructor and never changed.
        /// </summary>
        public string OriginSystem { get; }
    }
}
