/*
 * Keeps platform users in memory, keyed by Id, and serves both the ASP.NET Core Identity user
 * store calls and direct registration and update. User names must be unique ignoring case: TryAdd
 * and UpdateUser make that check under one lock, so two concurrent adds of the same name cannot
 * both pass it. Passwords are hashed with the Identity PasswordHasher before they are set on the
 * user. Normalized names are computed from Name on request instead of being stored.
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
    /// In-memory platform user store
    /// </summary>
    public class UserRuntimeStore : IPlatformUserStore
    {
        private readonly ConcurrentDictionary<string, DtoUser> _users = new ConcurrentDictionary<string, DtoUser>();
        private readonly IPasswordHasher<DtoUser> _passwordHasher = new PasswordHasher<DtoUser>();
        /// <summary>
        /// Makes the name-uniqueness check and the insert or rename that follows it one atomic
        /// step; the concurrent dictionary alone cannot join the two.
        /// </summary>
        private readonly object _syncObj = new object();

        public IQueryable<DtoUser> Users => _users.Values.AsQueryable();

        /// <summary>
        /// Returns null when the Id or the name is taken. A null id gets a new Guid string, and a
        /// null password is hashed as the empty string. The hash is computed before the add, so a
        /// rejected user still costs one hashing.
        /// </summary>
        public DtoUser RegisterUser(string userName, string password, string id = null)
        {
            var user = new DtoUser { Id = id ?? Guid.NewGuid().ToString(), Name = userName };
            user.PasswordHash = _passwordHasher.HashPassword(user, password ?? string.Empty);
            return TryAdd(user) ? user : null;
        }

        /// <summary>
        /// Returns null for an unknown id or when another user already holds the new name, ignoring
        /// case. Renaming a user to another casing of its own name succeeds, because the holder
        /// found is the user itself. A null name or password leaves that value unchanged. Example:
        /// with users a (Id 1) and B, UpdateUser("1", "b", null) returns null and a keeps its name.
        /// </summary>
        public DtoUser UpdateUser(string id, string newUserName, string newPassword)
        {
            if (id == null || !_users.TryGetValue(id, out DtoUser user))
                return null;

            lock (_syncObj)
            {
                if (newUserName != null && FindByName(newUserName) is DtoUser holder && holder != user)
                    return null;
                user.Name = newUserName ?? user.Name;
            }
            if (newPassword != null)
                user.PasswordHash = _passwordHasher.HashPassword(user, newPassword);
            return user;
        }

        public Task<IdentityResult> CreateAsync(DtoUser user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            // A user without an Id gets a new Guid string before the uniqueness check.
            user.Id ??= Guid.NewGuid().ToString();
            return Task.FromResult(TryAdd(user) ? IdentityResult.Success
                : IdentityResult.Failed(new IdentityError { Code = "DuplicateUser", Description = $"User '{user.Name}' already exists." }));
        }

        public Task<IdentityResult> UpdateAsync(DtoUser user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            // Stores the user under its Id, adding it if absent.
            _users[user.Id] = user;
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> DeleteAsync(DtoUser user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            _users.TryRemove(user.Id, out _);
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<DtoUser> FindByIdAsync(string userId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (userId == null)
                throw new ArgumentNullException(nameof(userId));
            _users.TryGetValue(userId, out DtoUser user);
            return Task.FromResult(user);
        }

        public Task<DtoUser> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (normalizedUserName == null)
                throw new ArgumentNullException(nameof(normalizedUserName));
            return Task.FromResult(FindByName(normalizedUserName));
        }

        public Task<string> GetUserIdAsync(DtoUser user, CancellationToken cancellationToken)
            => Task.FromResult(user?.Id ?? throw new ArgumentNullException(nameof(user)));

        public Task<string> GetUserNameAsync(DtoUser user, CancellationToken cancellationToken)
            => Task.FromResult(user?.Name ?? throw new ArgumentNullException(nameof(user)));

        public Task SetUserNameAsync(DtoUser user, string userName, CancellationToken cancellationToken)
        {
            (user ?? throw new ArgumentNullException(nameof(user))).Name = userName;
            return Task.CompletedTask;
        }

        // Names are compared case-insensitively, the normalized name is not kept
        public Task<string> GetNormalizedUserNameAsync(DtoUser user, CancellationToken cancellationToken)
            => Task.FromResult(user?.Name?.ToUpperInvariant());

        public Task SetNormalizedUserNameAsync(DtoUser user, string normalizedName, CancellationToken cancellationToken)
            => Task.CompletedTask;

        public Task SetPasswordHashAsync(DtoUser user, string passwordHash, CancellationToken cancellationToken)
        {
            (user ?? throw new ArgumentNullException(nameof(user))).PasswordHash = passwordHash;
            return Task.CompletedTask;
        }

        public Task<string> GetPasswordHashAsync(DtoUser user, CancellationToken cancellationToken)
            => Task.FromResult((user ?? throw new ArgumentNullException(nameof(user))).PasswordHash);

        /// <summary>
        /// Returns false for a null user instead of throwing, unlike the other accessors.
        /// </summary>
        public Task<bool> HasPasswordAsync(DtoUser user, CancellationToken cancellationToken)
            => Task.FromResult(!string.IsNullOrEmpty(user?.PasswordHash));

        public void Dispose()
        {
        }

        /// <summary>
        /// Adds the user unless its id or (case-insensitive) name is taken.
        /// </summary>
        private bool TryAdd(DtoUser user)
        {
            lock (_syncObj)
            {
                // The name check runs first, so a taken name rejects the user even when its Id is
                // new; TryAdd then rejects a taken Id.
                return FindByName(user.Name) == null && _users.TryAdd(user.Id, user);
            }
        }

        /// <summary>
        /// Linear scan over all users; a null name matches only users whose Name is null.
        /// </summary>
        private DtoUser FindByName(string userName)
            => _users.Values.FirstOrDefault(p => string.Equals(p.Name, userName, StringComparison.InvariantCultureIgnoreCase));
    }
}
