/*
 * Reads role-to-resource permissions from application configuration and turns them into
 * DtoAccessPermissions objects. It reads under UsersPermission:Roles, where each child gives a
 * role through its Name key and a Permissions section whose entries map resource names to lists of
 * access mode strings. Role and mode strings are matched against fixed names, ignoring case. Any
 * unrecognized value, or more than two modes for one resource, throws NotSupportedException and
 * aborts the whole read. Each call rereads the configuration, and nothing is cached.
 */
using Microsoft.Extensions.Configuration;
using NLog;
using RoleBasedAccessControlProvider.LocalizationResources;
using RoleBasedAccessControlProvider.Models;
using DraroVia.Common.Log;
using DraroVia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoleBasedAccessControlProvider
{
    internal class AppConfigAccessPermissionsProvider : IAccessPermissionsProvider
    {
        private static ILogger _logger = PlatformLogManager.GetDefaultLogger(); //NOSONAR
        private const string RootPermissionsSection = "UsersPermission";
        private const string AccessPermissionsSection = "Roles";
        private const string RoleNameKey = "Name";
        private const string RolePermissionsSection = "Permissions";

        private IConfigurationRoot _configuration;

        public AppConfigAccessPermissionsProvider(IConfigurationRoot configuration)
        {
            _configuration = configuration;
        }

        public IEnumerable<DtoAccessPermissions> GetAccessPermissions()
        {
            var permissions = new List<DtoAccessPermissions>();
            // A null configuration root and an absent section both give an empty result with a
            // warning, not an exception.
            var accessPermissions = _configuration?.GetSection($"{RootPermissionsSection}:{AccessPermissionsSection}");
            if (accessPermissions == null || !accessPermissions.Exists())
            {
                _logger.Warn("Access permissions was not configured.");
                return permissions;
            }

            foreach (var permissionsOption in accessPermissions.GetChildren())
            {
                var roleOption = permissionsOption.GetValue<string>(RoleNameKey);
                _logger.Info($"Reading configured access permissions. Role: {roleOption}.");

                // Permissions is a list of groups, and each group holds a set of resource keys;
                // all groups are flattened into one list for the role.
                var permissionsOptions = permissionsOption.GetSection(RolePermissionsSection).GetChildren();
                var resourcePermissions = GetResourcePermissionsOption(permissionsOptions);
                DtoAccessPermissions accessPermission = new DtoAccessPermissions()
                {
                    Role = ConvertRole(roleOption),
                    Permissions = resourcePermissions
                };
                permissions. Add(accessPermission);
            }

            return permissions;
        }

        private IEnumerable<Permissions> GetResourcePermissionsOption(IEnumerable<IConfigurationSection> permissionsOptions)
        {
            var permissions = new List<Permissions>();
            foreach(var permission in permissionsOptions)
            {
                foreach(var permissionItem in permission.GetChildren())
                {
                    var resource = permissionItem.Key;
                    // Each child value under the resource key is one mode string; for example,
                    // ResourceA:0 = read and ResourceA:1 = write give ["read", "write"], which
                    // becomes [Read, Write].
                    var accessModes = permissionItem.GetChildren().Select(p=>p.Value).ToArray();
                    _logger.Info($"Reading configured access permissions. Resource: {resource}, AccessModes: {StringUtil.JoinFilter(", ", accessModes)}");
                    permissions.Add(new Permissions() { ResourceName = resource, AccessModes = ConvertAccessModes(accessModes) });
                }
            }

            return permissions;
        }

        private AccessType[] ConvertAccessModes(string[] accessModes)
        {
            // Two is the limit whatever the content, so duplicates such as read, read pass. An
            // empty list also passes, and its permission can satisfy no request in
            // AuthorizationService.
            if (accessModes.Length > 2)
            {
                _logger.Warn("Maximum two access modes are supported.");
                throw new NotSupportedException(Error.ERR_MSG_MAX_TWO_ACCESS_MODE_SUPPORTED);
            }

            return accessModes.Select(ConvertAccessMode).ToArray();
        }

        private AccessType ConvertAccessMode(string accessMode)
        {
            // The comparison ignores case, so Write and WRITE both map to AccessType.Write.
            if (accessMode.Equals("write", StringComparison.InvariantCultureIgnoreCase))
            {
                return AccessType.Write;
            }
            if (accessMode.Equals("read", StringComparison.InvariantCultureIgnoreCase))
            {
                return AccessType.Read;
            }

            _logger.Warn($"Access mode '{accessMode}' not supported.");
            throw new NotSupportedException(string.Format(Error.ERR_MSG_ACCESS_MODE_NOT_SUPPORTED, accessMode));
        }

        private RoleType ConvertRole(string roleOption)
        {
            // Only global_admin, console_user and cyleno_service are recognized, in any letter
            // case.
            if (roleOption.Equals("global_admin", StringComparison.InvariantCultureIgnoreCase))
            {
                return RoleType.GlobalAdministrator;
            }
            if (roleOption.Equals("console_user", StringComparison.InvariantCultureIgnoreCase))
            {
                return RoleType.ConsoleUser;
            }
            if (roleOption.Equals("cyleno_service", StringComparison.InvariantCultureIgnoreCase))
            {
                return RoleType.CylenoService;
            }

            _logger.Warn($"Role type '{roleOption}' not supported.");
            throw new NotSupportedException(string.Format(Error.ERR_MSG_ROLE_NOT_SUPPORTED, roleOption));
        }
    }
}
