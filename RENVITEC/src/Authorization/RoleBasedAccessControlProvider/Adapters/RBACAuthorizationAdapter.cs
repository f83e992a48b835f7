/*
 * Bridges the application's authorization interface onto the AccessControlProvider one. Each call
 * goes to the wrapped IAuthorization. The two Authorize overloads first rebuild the resource
 * identity as an AccessControlProvider.ResourceIdentity, and GetUserRole passes the user straight
 * through.
 */
using AccessControlProvider;
using LanroLia.Core.Common.Authorization;
using LanroLia.Core.Common.Authorization.DTO;
using UserManagement.DTO;
using IAuthorization = AccessControlProvider.IAuthorization;
using ResourceIdentity = LanroLia.Core.Common.Authorization.DTO.ResourceIdentity;

namespace Authorization.RoleBasedAccessControlProvider.Adapters;

internal class RBACAuthorizationAdapter : LanroLia.Core.Common.Authorization.IAuthorization
{
    private IAuthorization _authorization;
    public RBACAuthorizationAdapter(IAuthorization authorization)
    {
        _authorization = authorization;
    }
    
    public bool Authorize(IUserIdentity userIdentity, ResourceIdentity resourceIdentity)
    {
        return _authorization.Authorize(userIdentity, Convert(resourceIdentity));
    }

    public bool Authorize(string userRole, ResourceIdentity resourceIdentity)
    {
        return _authorization.Authorize(userRole, Convert(resourceIdentity));
    }

    public string GetUserRole(IUserIdentity user)
    {
        return _authorization.GetUserRole(user);
    }

    private IResourceIdentity Convert(ResourceIdentity resource)
    {
        // Builds a new identity on every call, passing owner id, resource name and command name
        // positionally in that order.
        return new AccessControlProvider.ResourceIdentity(resource.ResourceOwnerId, resource.ResourceName, resource.CommandName);
    }
}
