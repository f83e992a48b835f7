/*
 * Keeps roles in a thread-safe dictionary keyed by role Id and implements the ASP.NET Core
 * Identity role store on top of it, so every operation returns an already finished task. Names are
 * matched ignoring case and no normalized name is stored, so SetNormalizedRoleNameAsync does
 * nothing and the normalized name is computed from Name on each request.
 */
using DraroVia.Common.Authentication.DTO;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DraroVia.Common.Authentication.Identity.Stores
{
    /// <summary>
    /// In-memory platform role store
    /// </summary>
    public class RoleRuntimeStore : IRoleStore<DtoUserRole>
    {
        private readonly ConcurrentDictionary<Guid, DtoUserRole> _roles = new ConcurrentDictionary<Guid, DtoUserRole>();

        /// <summary>
        /// TryAdd fails only when the Id is already present, which is reported as a DuplicateRole
        /// error; two roles with different Ids and the same name are both accepted.
        /// </summary>
        public Task<IdentityResult> CreateAsync(DtoUserRole role, CancellationToken cancellationToken)
            => Task.FromResult(_roles.TryAdd(role.Id, role) ? IdentityResult.Success
                : IdentityResult.Failed(new IdentityError { Code = "DuplicateRole", Description = $"Role '{role.Name}' already exists." }));

        /// <summary>
        /// Indexer assignment adds the role when its Id is absent, so this update never reports
        /// failure.
        /// </summary>
        public Task<IdentityResult> UpdateAsync(DtoUserRole role, CancellationToken cancellationToken)
        {
            _roles[role.Id] = role;
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> DeleteAsync(DtoUserRole role, CancellationToken cancellationToken)
        {
            _roles.TryRemove(role.Id, out _);
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<string> GetRoleIdAsync(DtoUserRole role, CancellationToken cancellationToken) => Task.FromResult(role.Uid);

        public Task<string> GetRoleNameAsync(DtoUserRole role, CancellationToken cancellationToken) => Task.FromResult(role.Name);

        public Task SetRoleNameAsync(DtoUserRole role, string roleName, CancellationToken cancellationToken)
        {
            role.Name = roleName;
            return Task.CompletedTask;
        }

        public Task<string> GetNormalizedRoleNameAsync(DtoUserRole role, CancellationToken cancellationToken)
            => Task.FromResult(role.Name?.ToUpperInvariant());

        public Task SetNormalizedRoleNameAsync(DtoUserRole role, string normalizedName, CancellationToken cancellationToken)
            => Task.CompletedTask;

        /// <summary>
        /// An id that is not a Guid yields null rather than an exception.
        /// </summary>
        public Task<DtoUserRole> FindByIdAsync(string roleId, CancellationToken cancellationToken)
            => Task.FromResult(Guid.TryParse(roleId, out Guid id) && _roles.TryGetValue(id, out DtoUserRole role) ? role : null);

        /// <summary>
        /// Scans every role, so the cost grows with the role count; the name passed in may be in
        /// any case.
        /// </summary>
        public Task<DtoUserRole> FindByNameAsync(string normalizedRoleName, CancellationToken cancellationToken)
            => Task.FromResult(_roles.Values.FirstOrDefault(p => string.Equals(p.Name, normalizedRoleName, StringComparison.InvariantCultureIgnoreCase)));

        public void Dispose()
        {
        }
    }
}
