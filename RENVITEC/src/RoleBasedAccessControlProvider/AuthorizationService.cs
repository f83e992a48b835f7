/*
 * Answers whether a user may run a plugin command by looking up which resources the command
 * touches and whether the user holds a matching permission on each. Command resource descriptions
 * come from the CommandAccessRulesProvider. User permissions live in a UserPermissionsProvider
 * created privately here: SavePermissions and RemovePermissions write to it, and CheckPermissions
 * reads from it. That inner provider's PermissionsChanged notifications are forwarded through this
 * class's own event.
 */
using AccessControlProvider;
using NLog;
using RoleBasedAccessControlProvider.LocalizationResources;
using RoleBasedAccessControlProvider.Models;
using DraroVia.Common.Log;
using DraroVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider
{
    internal class AuthorizationService : IUserPermissionsProvider
    {
        private UserPermissionsProvider _userPermissionsRuntimeProvider;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger(); //NOSONAR
        private CommandAccessRulesProvider _commandAccessRulesProvider;
        public event Action<PermissionsChangeEventArgs> PermissionsChanged;

        public AuthorizationService(CommandAccessRulesProvider commandAccessRulesProvider)
        {
            _commandAccessRulesProvider = commandAccessRulesProvider;
            _userPermissionsRuntimeProvider = new UserPermissionsProvider();
            // The lambda reads PermissionsChanged at raise time, so subscribers added after
            // construction still receive inner changes.
            _userPermissionsRuntimeProvider.PermissionsChanged += (args) => { PermissionsChanged?.Invoke(args); };
        }

        public bool CheckPermissions(IUserIdentity user, IResourceIdentity resource)
        {
            _logger.Trace($"User authorization. [Username: '{user?.Name}', Command: '{resource.CommandName}']");
            // Throws ArgumentException for an unknown plugin or command before the user is
            // checked, so even anonymous callers see that failure.
            var requestedCommandDescription = GetCommandDescription(resource.ResourceOwnerId, resource.CommandName);

            // Commands that name no resources are open to everyone, including a null user.
            if (requestedCommandDescription?.ResourceNames == null || requestedCommandDescription.ResourceNames.Length == 0)
            {
                return true;
            }

            // Past this point the command's resources are protected, so an anonymous caller is
            // refused.
            if (user == null)
            {
                return false;
            }

            return AuthorizeResourceAccess(user, requestedCommandDescription.ResourceNames, requestedCommandDescription.RequestModifyMode);
        }

        public void SavePermissions(IUserIdentity user, IEnumerable<Permissions> permissions)
        {
            _userPermissionsRuntimeProvider.SavePermissions(user, permissions);
        }
        public void RemovePermissions(IUserIdentity user)
        {
            _userPermissionsRuntimeProvider.RemovePermissions(user);
        }

        private DtoCommandResourceDescription GetCommandDescription(string pluginId, string commandName)
        {
            _logger.Trace($"Getting plugin description. [Plugin Id: '{pluginId}', Command: '{commandName}']");
            var commandResourceDescription = _commandAccessRulesProvider.GetCommandResourceDescription(pluginId, commandName);
            if (commandResourceDescription == null)
            {
                _logger.Warn($"Resource description not found. [Plugin: {pluginId}, command: {commandName}]");
                throw new ArgumentException(string.Format(Error.ERR_MSG_RESOURCE_DESCRIPTION_NOT_FOUND, pluginId, commandName));
            }

            return commandResourceDescription;
        }

        private bool AuthorizeResourceAccess(IUserIdentity user, string[] resourceNames, bool requestModifyMode)
        {
            _logger.Trace($"User authorization. [Username: '{user?.Name}', Resource: '{StringUtil.JoinFilter(", ", resourceNames)}', Requested modify mode: {requestModifyMode}]");
            // Modify requests need Write and all others need Read. Modes are matched exactly, so
            // Write alone does not grant Read.
            var requestedAccessMode = requestModifyMode ? AccessType.Write : AccessType.Read;

            var userPermissions = GetUserPermissions(user);

            if(AuthorizeMember(userPermissions, resourceNames, requestedAccessMode))
            {
                return true;
            }

            return false;
        }
        private IEnumerable<Permissions> GetUserPermissions(IUserIdentity user)
        {
            return _userPermissionsRuntimeProvider.GetPermissions(user?.Id);
        }
        private bool AuthorizeMember(IEnumerable<Permissions> permissions, string[] resourceNames, AccessType requestedAccessMode)
        {
            // Every named resource must pass. For example, a write request on resources A and B
            // needs Write on both, and Write on A with only Read on B fails.
            return resourceNames.All(resource =>
            {
                return HasPermission(permissions, resource, requestedAccessMode);
            });
        }
        private bool HasPermission(IEnumerable<Permissions> permissions, string resourceName, AccessType requestedAccessMode)
        {
            if (permissions == null)
            {
                return false;
            }

            // Resource names are compared ignoring case, and a null permission set denies access.
            return permissions.Any(p => p.ResourceName.Equals(resourceName, StringComparison.InvariantCultureIgnoreCase) && p.AccessModes.Any(mode => requestedAccessMode == mode));
        }
    }
}
