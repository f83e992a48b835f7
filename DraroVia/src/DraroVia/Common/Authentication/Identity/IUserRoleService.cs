/*
 * Platform service giving role names as strings: a user's role, system and admin roles, all roles.
 */
using DraroVia.Common.Configuration;

namespace DraroVia.Common.Authentication.Identity
{
    /// <summary>
    /// User role management
    /// </summary>
    public interface IUserRoleService : IPlatformService
    {
        string GetUserRole(string username);
        string GetSystemRole();
        string GetAdminRole();
        string[] GetAllRoles();
    }
}
