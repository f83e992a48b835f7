/*
 * Exposes one object that is both authorization checker and permissions configurator by delegating
 * every call to one of two injected collaborators. Authorize and GetUserRole go to the
 * IAuthorization, while rule registration goes to the IPermissionsConfigurator. It keeps no state
 * beyond those two references and adds no logic, so results and exceptions come straight from the
 * collaborators.
 */
using RoleBasedAccessControlProvider.Interfaces;
using LanroLia.Core.Common.Authorization;
using LanroLia.Core.Common.Authorization.DTO;
using UserManagement.DTO;
using IAuthorization = LanroLia.Core.Common.Authorization.IAuthorization;
using IAuthorizationProvider = LanroLia.Core.Common.Authorization.IAuthorizationProvider;
using IPermissionsConfigurator = LanroLia.Core.Common.Authorization.IPermissionsConfigurator;

namespace Authorization.RoleBasedAccessControlProvider;

internal class AuthorizationProvider : IAuthorizationProvider, IPermissionsConfigurator, IAuthorization
{
    /// <summary>
    /// Target of both RegisterResourceAccessRules overloads; set once in the constructor and never
    /// null-checked.
    /// </summary>
    private IPermissionsConfigurator _permissionsConfigurator;
    private IAuthorization _authorization;
    public AuthorizationProvider(IPermissionsConfigurator permissionsConfigurator,
        IAuthorization authorization)
    {
        _permissionsConfigurator = permissionsConfigurator;
        _authorization = authorization;
    }
    
    /// <summary>
    /// Both Authorize overloads return the collaborator's answer unchanged, without caching.
    /// </summary>
    public bool Authorize(IUserIdentity userIdentity, ResourceIdentity resourceIdentity)
    {
        return _authorization.Authorize(userIdentity, resourceIdentity);
    }

    public bool Authorize(string userRole, ResourceIdentity resourceIdentity)
    {
        return _authorization.Authorize(userRole, resourceIdentity);
    }

    public string GetUserRole(IUserIdentity user)
    {
        return _authorization.GetUserRole(user);
    }

    public void RegisterResourceAccessRules(DtoCommandResourceDescription commandDescription)
    {
        _permissionsConfigurator.RegisterResourceAccessRules(commandDescription);
    }

    public void RegisterResourceAccessRules(IEnumerable<DtoCommandResourceDescription> commandsDescriptions)
    {
        _permissionsConfigurator.RegisterResourceAccessRules(commandsDescriptions);
    }
}
