/*
 * Pairs one role with the resource permissions configured for it.
 * AppConfigAccessPermissionsProvider builds one per configured role, and Permissions defaults to
 * an empty list.
 */
using RoleBasedAccessControlProvider.Models;
using System.Collections.Generic;

namespace RoleBasedAccessControlProvider
{
    internal class DtoAccessPermissions //NOSONAR
    {
        /// <summary>
        /// Role
        /// </summary>
        public RoleType Role { get; set; }
        /// <summary>
        /// Permissions
        /// </summary>
        public IEnumerable<Permissions> Permissions { get; set; } = new List<Permissions>();
    }
}
