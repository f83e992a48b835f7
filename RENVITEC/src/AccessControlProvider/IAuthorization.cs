/*
 * Decides resource access from either a user identity or a role string, and resolves a user's
 * role.
 */
using UserManagement.DTO;

namespace AccessControlProvider
{
    public interface IAuthorization
    {
        bool Authorize(IUserIdentity userIdentity, IResourceIdentity resourceIdentity);

        bool Authorize(string userRole, IResourceIdentity resourceIdentity);

        string GetUserRole(IUserIdentity user);
    }
}
