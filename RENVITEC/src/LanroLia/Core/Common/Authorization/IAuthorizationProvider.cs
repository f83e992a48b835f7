/*
 * Contracts for deciding whether a user, or a role name, may run a command on a named resource,
 * and for registering the access rules of commands; IAuthorizationProvider combines the two. A
 * ResourceIdentity names the subject of a single check, while a DtoCommandResourceDescription
 * describes a command together with the resources it touches.
 */
using LanroLia.Core.Common.Authorization.DTO;
using UserManagement.DTO;

namespace LanroLia.Core.Common.Authorization
{
    public interface IAuthorization
    {
        bool Authorize(IUserIdentity userIdentity, ResourceIdentity resourceIdentity);

        /// <summary>
        /// Checks a role name directly, with no user lookup.
        /// </summary>
        bool Authorize(string userRole, ResourceIdentity resourceIdentity);

        string GetUserRole(IUserIdentity user);
    }

    public interface IPermissionsConfigurator
    {
        void RegisterResourceAccessRules(DtoCommandResourceDescription commandDescription);

        void RegisterResourceAccessRules(IEnumerable<DtoCommandResourceDescription> commandsDescriptions);
    }

    /// <summary>
    /// Authorization of plugin commands and registration of their access rules.
    /// </summary>
    public interface IAuthorizationProvider : IAuthorization, IPermissionsConfigurator
    {
    }
}

namespace LanroLia.Core.Common.Authorization.DTO
{
    public class ResourceIdentity
    {
        public ResourceIdentity(string resourceOwnerId, string resourceName, string commandName)
        {
            ResourceOwnerId = resourceOwnerId;
            ResourceName = resourceName;
            CommandName = commandName;
        }

        public string ResourceOwnerId { get; }
        public string ResourceName { get; }
        public string CommandName { get; }
    }

    public class DtoCommandResourceDescription
    {
        /// <summary>
        /// The defaults are empty strings and an empty array, so a description deserialized without
        /// these fields carries no nulls.
        /// </summary>
        public string ResourceOwnerId { get; set; } = string.Empty;
        public string CommandName { get; set; } = string.Empty;
        public bool RequestModifyMode { get; set; }
        public string[] ResourceNames { get; set; } = Array.Empty<string>();
    }
}
