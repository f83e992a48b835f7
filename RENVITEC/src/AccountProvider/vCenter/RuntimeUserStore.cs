/*
 * Implements the ASP.NET Core Identity user, password, role and queryable stores in memory. User
 * records live in a UserManager list and are found by Id or by case-insensitive user name. The
 * password and normalized-name setters write straight onto the User object. Roles are kept
 * separately in a concurrent dictionary keyed by User, whose equality is Id-only, and each user
 * holds at most one role. The store has no persistence, so its contents exist only for the life of
 * the instance.
 */
using AccountProvider.vCenter.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using UserManager = AccountProvider.vCenter.UserManager;
using System.Collections.Concurrent;

namespace AccountProvider.vCenter
{
	internal class RuntimeUserStore :
		IUserStore<AccountProvider.vCenter.Models.User>,
		IUserPasswordStore<AccountProvider.vCenter.Models.User>,
		IQueryableUserStore<AccountProvider.vCenter.Models.User>,
		IUserRoleStore<AccountProvider.vCenter.Models.User>
	{
		private UserManager _userManager;

		/// <summary>
		/// One role per user: the value is a single role name, not a set.
		/// </summary>
		private ConcurrentDictionary<User, string> _userRoles = new();

		public RuntimeUserStore()
		{
			_userManager = new UserManager();
		}

		public void Dispose()
		{

		}

		#region IUserStore<User>

		public Task<IdentityResult> CreateAsync(User user, CancellationToken cancellationToken = default(CancellationToken))
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			// If a user with the same Id already exists, AddUserData throws ArgumentException,
			// which escapes this method instead of becoming a failed IdentityResult.
			_userManager.AddUserData(user);
			return Task.FromResult(IdentityResult.Success);
		}

		public Task<IdentityResult> DeleteAsync(User user, CancellationToken cancellationToken = default(CancellationToken))
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			// An Id that is not in the list is ignored, and Success is still returned.
			_userManager.RemoveUserData(user.Id);
			return Task.FromResult(IdentityResult.Success);
		}

		public Task<User> FindByIdAsync(string userId, CancellationToken cancellationToken = default(CancellationToken))
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (userId == null)
				throw new ArgumentNullException("userId");
			// Null and empty ids are rejected with different exceptions; an unknown id yields a
			// null user.
			if (string.IsNullOrEmpty(userId))
				throw new ArgumentException(message: "Not a valid GUID id", paramName: "userId");
			return Task.FromResult(_userManager.GetUserDataByUserId(userId));
		}

		public Task<User> FindByNameAsync(string userName, CancellationToken cancellationToken = default(CancellationToken))
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (userName == null)
				throw new ArgumentNullException("userName");
			// Matches UserName ignoring case under the invariant culture and returns the first
			// hit, or null when nothing matches.
			return Task.FromResult(_userManager?.GetUsersData()?.FirstOrDefault(p => p.UserName?.Equals(userName, StringComparison.InvariantCultureIgnoreCase) ?? false));
		}

		#endregion

		#region IUserPasswordStore<User> Members

		public Task<string> GetNormalizedUserNameAsync(User user, CancellationToken cancellationToken)
		{
			throw new NotImplementedException();
		}

		public Task<string> GetPasswordHashAsync(User user, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			// Returns the hash kept on the object itself; the store keeps no hash of its own.
			return Task.FromResult(user.PasswordHash);
		}

		public Task<string> GetUserIdAsync(User user, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			return Task.FromResult(user.Id.ToString());
		}

		public Task<string> GetUserNameAsync(User user, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			return Task.FromResult(user.UserName);
		}

		public Task<bool> HasPasswordAsync(User user, CancellationToken cancellationToken)
		{
			throw new NotImplementedException();
		}

		public Task SetNormalizedUserNameAsync(User user, string normalizedName, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			// A null name is rejected; the value is written only onto the object.
			user.NormalizedUserName = normalizedName ?? throw new ArgumentNullException("normalizedName");
			return Task.FromResult<object>(null);
		}

		public Task SetPasswordHashAsync(User user, string passwordHash, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			// Same pattern for the hash: null is rejected, and the value lands on the User object,
			// which the list holds by reference once created.
			user.PasswordHash = passwordHash ?? throw new ArgumentNullException("passwordHash");
			return Task.FromResult<object>(null);
		}

		public Task SetUserNameAsync(User user, string userName, CancellationToken cancellationToken)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region IUserStore<User> Members

		public Task<IdentityResult> UpdateAsync(User user, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			if (user == null)
				throw new ArgumentNullException("user");
			// Replaces the stored entry with the same Id; an unknown Id is ignored, but Success is
			// still returned.
			_userManager.UpdateUserData(user);
			return Task.FromResult(IdentityResult.Success);
		}
		#endregion

		#region IUserRoleStore<User> Members

		public Task AddToRoleAsync(User user, string roleName, CancellationToken cancellationToken)
		{
			// Adding a second role replaces the first: after adding "Admin" and then "Viewer",
			// GetRolesAsync returns only ["Viewer"].
			_userRoles.AddOrUpdate(user, roleName, (User o, string currentRole) => roleName);

			return Task.CompletedTask;
		}

		public Task RemoveFromRoleAsync(User user, string roleName, CancellationToken cancellationToken)
		{
			// roleName is ignored; whatever role the user has is dropped.
			_userRoles.Remove(user, out _);
			return Task.CompletedTask;
		}

		public Task<IList<string>> GetRolesAsync(User user, CancellationToken cancellationToken)
		{
			if (_userRoles.TryGetValue(user, out string role))
			{
				return Task.FromResult<IList<string>>(new List<string>
				{
					role
				});
			}

			// A user with no role gets an empty list, not null.
			return Task.FromResult<IList<string>>(new List<string>());
		}

		public Task<bool> IsInRoleAsync(User user, string roleName, CancellationToken cancellationToken)
		{
			if (_userRoles.TryGetValue(user, out string role))
			{
				// Compares with the current culture ignoring case, while GetUsersInRoleAsync
				// compares under the invariant culture.
				return Task.FromResult(role.Equals(roleName, StringComparison.CurrentCultureIgnoreCase));
			}

			return Task.FromResult(false);
		}

		public Task<IList<User>> GetUsersInRoleAsync(string roleName, CancellationToken cancellationToken)
		{
			// Scans every role entry, so only users that were given a role can appear.
			var result = _userRoles.Where(p => p.Value.Equals(roleName, StringComparison.InvariantCultureIgnoreCase))
				.Select(p => p.Key);
			return Task.FromResult<IList<User>>(result.ToList());
		}

		#endregion

		#region IQueryableUserStore<AccountProvider.vCenter.Models.User> Members

		public IQueryable<AccountProvider.vCenter.Models.User> Users
		{
			get
			{
				// Queries the live list from UserManager, so results follow later additions and
				// removals.
				return _userManager.GetUsersData().AsQueryable();
			}
		}

		#endregion
	}
}
