/*
 * Carries the user whose permissions changed, plus current, added and removed permission lists.
 * The user is fixed once constructed, and each list starts empty, so enumerating one that was
 * never set yields nothing.
 */
using RoleBasedAccessControlProvider.Models;
using System;
using System.Collections.Generic;
using UserManagement.DTO;

namespace RoleBasedAccessControlProvider
{
    public class PermissionsChangeEventArgs : EventArgs
    {
        public PermissionsChangeEventArgs(IUserIdentity user)
        {
            User = user;
        }
        public IUserIdentity User { get; init; }
        public IEnumerable<Permissions> CurrentPermissions { get; set; } = new List<Permissions>();
        public IEnumerable<Permissions> AddedPermissions { get; set; } = new List<Permissions>();
        public IEnumerable<Permissions> RemovedPermissions { get; set; } = new List<Permissions>();
    }
}
