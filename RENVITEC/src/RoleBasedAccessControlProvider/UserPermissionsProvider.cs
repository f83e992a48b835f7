/*
 * Holds each user's permission list in memory, keyed by user id. Saving replaces a user's list and
 * removing drops it. After each change it raises PermissionsChanged with the current, added and
 * removed permissions. Listeners see the dictionary already updated.
 */
using NLog;
using NLog.Fluent;
using System;
using System.Collections.Generic;
using System.Linq;
using RoleBasedAccessControlProvider.Models;
using UserManagement.DTO;

using DraroVia.Common.Log;
using DraroVia.Utils;

namespace RoleBasedAccessControlProvider
{
    internal class UserPermissionsProvider
    {
        public event Action<PermissionsChangeEventArgs> PermissionsChanged;

        public IEnumerable<Permissions> GetPermissions(string userId)
        {
            // A null or empty id and an unknown user both yield an empty sequence instead of
            // throwing.
            if (String.IsNullOrEmpty(userId) || !_userPermissionsDictionary.ContainsKey(userId)) 
            {
                return Enumerable.Empty<Permissions>();
            }

            return _userPermissionsDictionary[userId];
        }

        public bool SavePermissions(IUserIdentity user, IEnumerable<Permissions> permissions)
        {
            _logger.Info($"Save user '{user.Name}' permissions. [UserId: {user.Id}, Origin: {user.OriginSystem}, " +
                $"Permissions: {StringUtil.JoinFilter(", ", permissions.Select(p => p.ResourceName + ":" + StringUtil.JoinFilter(", ", p.AccessModes)))}]");

            if (_userPermissionsDictionary.ContainsKey(user.Id))
            {
                IEnumerable<Permissions> currentPermissions = _userPermissionsDictionary[user.Id];
                // Except is deferred and uses Permissions equality. It still compares against the
                // old list because the next step stores a new list rather than changing the old
                // one. Example: current {A, B}, new {B, C} gives added {C} and removed {A}.
                IEnumerable<Permissions> addedPermissions = permissions.Except(currentPermissions);
                IEnumerable<Permissions> removedPermissions = currentPermissions.Except(permissions);
                // ToList stores a copy, so later changes to the caller's collection do not alter
                // the saved permissions.
                _userPermissionsDictionary[user.Id] = permissions.ToList();
                InvokePermissionsChangedEvent(user, permissions, addedPermissions, removedPermissions);
            }
            else 
            {
                _userPermissionsDictionary.Add(user.Id, permissions.ToList());
                // For a user with no saved entry, every given permission counts as added and none
                // as removed.
                InvokePermissionsChangedEvent(user, permissions, permissions, Enumerable.Empty<Permissions>());
            }

            _logger.Info($"Saving permissions for user '{user.Name}' completed. [UserId: {user.Id}, Origin: {user.OriginSystem}, " +
                $"Permissions: {StringUtil.JoinFilter(", ", permissions.Select(p => p.ResourceName + ":" + StringUtil.JoinFilter(", ", p.AccessModes)))}]");

            // The result is true on every path that does not throw.
            return true;
        }

        public bool RemovePermissions(IUserIdentity user)
        {
            _logger.Info($"Remove user '{user.Name}' permissions. [UserId: {user.Id}, Origin: {user.OriginSystem}]");

            IList<Permissions> currentPermissions;
            // For an unknown id this leaves currentPermissions null, but the event below is raised
            // only after a successful removal.
            _userPermissionsDictionary.TryGetValue(user.Id, out currentPermissions);

            // Remove returns false for an unknown id; no event is raised and false is returned.
            var result = _userPermissionsDictionary.Remove(user.Id);
            if (result)
            {
                InvokePermissionsChangedEvent(user, Enumerable.Empty<Permissions>(), Enumerable.Empty<Permissions>(), currentPermissions);
            }
         
            _logger.Info($"Removing permissions for user '{user.Name}' successfully: {result}. [UserId: {user.Id}, Origin: {user.OriginSystem}]");
            return result;
        }

        private void InvokePermissionsChangedEvent(IUserIdentity user, IEnumerable<Permissions> currentPermissions,
            IEnumerable<Permissions> addedPermissions,
            IEnumerable<Permissions> removedPermissions)
        {
            // Null sequences are replaced with empty ones, so handlers can enumerate all three
            // properties without checks.
            var eventArgs = new PermissionsChangeEventArgs(user)
            {
                CurrentPermissions = currentPermissions ?? Enumerable.Empty<Permissions>(),
                AddedPermissions = addedPermissions ?? Enumerable.Empty<Permissions>(),
                RemovedPermissions = removedPermissions ?? Enumerable.Empty<Permissions>()
            };
            // Handlers run synchronously on the calling thread; with no subscribers nothing
            // happens.
            PermissionsChanged?.Invoke(eventArgs);
        }

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private Dictionary<string, IList<Permissions>> _userPermissionsDictionary = new Dictionary<string, IList<Permissions>>();
    }
}
