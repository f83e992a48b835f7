/*
 * Builds the authorization provider over one IRBACProvider, which is wrapped twice: once as the
 * permissions configurator and once as the authorization checker, because it serves both
 * AccessControlProvider interfaces.
 */
using AccessControlProvider;
using Authorization.RoleBasedAccessControlProvider.Adapters;
using RoleBasedAccessControlProvider.Interfaces;
using LanroLia.Core.Common.Authorization;
using IAuthorizationProvider = LanroLia.Core.Common.Authorization.IAuthorizationProvider;

namespace Authorization.RoleBasedAccessControlProvider;

public class RBACAuthProviderFactory
{
    private RBACPermissionsConfiguratorAdapter _permissionsConfiguratorAdapter;
    private RBACAuthorizationAdapter _authorizationAdapter;

    public RBACAuthProviderFactory(IRBACProvider rbacProvider)
    {
        _permissionsConfiguratorAdapter = new RBACPermissionsConfiguratorAdapter(rbacProvider);
        _authorizationAdapter = new RBACAuthorizationAdapter(rbacProvider);
    }

    /// <summary>
    /// Each call returns a new provider, but every provider shares the two adapters made in the
    /// constructor.
    /// </summary>
    public IAuthorizationProvider Create()
    {
        return new AuthorizationProvider(_permissionsConfiguratorAdapter, _authorizationAdapter);
    }
}
