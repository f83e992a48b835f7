/*
 * Combines several account providers, keyed by origin name, behind one facade that routes each
 * call to the provider whose origin matches the request or user. A shared cache of
 * InternalUserIdentity objects is rebuilt from every provider's user list and serves lookups by
 * internal ID. Write operations first read the user from this cache, convert it back to the
 * provider's raw form, call the provider, and then force a cache rebuild. Provider events are
 * re-raised with identities rebuilt as InternalUserIdentity, so subscribers receive the internal
 * ID instead of the provider's own ID.
 */
using System.Collections.Concurrent;
using AccountProvider;
using AccountProvider.Models;
using DraroVia.Common.Log;
using DraroVia.Utils;
using UserManagement.DTO;
using NLog;

namespace AccountProvidersManagement
{
    public class AccountsController : IAccountController, IUserDataProvider
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Passed to the cache as 60000 milliseconds.
        /// </summary>
        private readonly TimeSpan _usersCacheUpdateInterval = new TimeSpan(0, 0, 60);

        private Dictionary<string, IAccountProvider> _accountProviders;
        private ObjectsCache<InternalUserIdentity> _usersCache;

        public event Action<UserAddedEventArgs> UserAdded;
        public event Action<UserChangedArgs<IUserIdentity>> UserChanged;
        public event Action<UserRemovedEventArgs> UserRemoved;

        public AccountsController(params IAccountProvider[] accountProviders)
        {
            // ToDictionary throws ArgumentException if two providers report the same OriginName.
            _accountProviders = accountProviders.ToDictionary(p => p.OriginName, p => p);

            // The cache gets its contents only from DoUpdateCacheItems, which queries all
            // providers.
            _usersCache = new ObjectsCache<InternalUserIdentity>(DoUpdateCacheItems, (int)_usersCacheUpdateInterval.TotalMilliseconds);

            // Provider events reach subscribers only through the Raise handlers below, which
            // translate identities.
            foreach (var accountProvider in _accountProviders.Values)
            {
                accountProvider.UserAdded += RaiseUserAddedEvent;
                accountProvider.UserChanged += RaiseUserChangedEvent;
                accountProvider.UserRemoved += RaiseUserRemovedEvent;
            }
        }

        public UserAuthenticationContext Authenticate(IAuthenticationData authenticationData)
        {
            var externalAuthContext = GetAccountProviderByOrigin(authenticationData.OriginSystem).Authenticate(authenticationData);

            // A null user yields a context that carries only the provider's error message.
            if (externalAuthContext.User == null)
            {
                return new UserAuthenticationContext(externalAuthContext.ErrorMessage);
            }

            // A failed attempt with a non-null user skips this step, but the next call still looks
            // the user up again through GetUser, which can refresh the cache.
            if (externalAuthContext.Successfully)
            {
                UpdateUsersCacheIfUserNotFound(externalAuthContext.User);
            }

            // The returned user is fetched again from the provider by name and origin, so it
            // carries the internal ID.
            return ReplaceRawUserToInternal(externalAuthContext);
        }

        public AccountProvider.Models.User GetUser(string userName, string originSystem)
        {
            var user = GetAccountProviderByOrigin(originSystem).GetUser(userName, originSystem);

            if (user == null)
            {
                return null;
            }

            // Conversion computes the internal ID, which is the key the cache check below uses.
            var userIdentity = ConvertUserRawToInternal(user);
            UpdateUsersCacheIfUserNotFound(userIdentity);

            return userIdentity;
        }

        /// <summary>
        /// Looks up user.Id as an internal ID; passing a provider's raw ID will not match a cached
        /// entry.
        /// </summary>
        public AccountProvider.Models.User GetUser(IUserIdentity user)
        {
            return _usersCache.GetItem(user.Id);
        }

        public AccountProvider.Models.User GetUserByInternalId(string id)
        {
            return _usersCache.GetItem(id);
        }

        public IEnumerable<AccountProvider.Models.User> GetUsers()
        {
            return _usersCache.GetItems();
        }

        public void ChangePassword(IUserIdentity user, string oldPassword, string newPassword)
        {
            // Throws ArgumentException if the user is not cached or its origin differs. A password
            // change does not rebuild the cache.
            var userRaw = GetCachedUserRawData(user);
            GetAccountProvider(user).ChangePassword(userRaw, oldPassword, newPassword);
        }

        public void ChangePassword(IUserIdentity user, string newPassword)
        {
            var userRaw = GetCachedUserRawData(user);
            GetAccountProvider(user).ChangePassword(userRaw, newPassword);
        }

        public IUserIdentity CreateUser(UserCreationContext creationContext)
        {
            var userRaw = GetAccountProviderByOrigin(creationContext.OriginSystem).CreateUser(creationContext);
            var userIdentity = ConvertUserRawToInternal(userRaw);

            UpdateUsersCacheIfUserNotFound(userIdentity);

            return userIdentity;
        }

        public bool RemoveUser(IUserIdentity user)
        {
            var userRaw = GetCachedUserRawData(user);
            var result = GetAccountProviderByOrigin(user.OriginSystem).RemoveUser(userRaw);

            // The cache is rebuilt whatever the provider returned.
            RefreshUsersCache();

            return result;
        }

        public void ChangeUsername(IUserIdentity user, string newName, string password)
        {
            var userRaw = GetCachedUserRawData(user);
            GetAccountProvider(user).ChangeUsername(userRaw, newName, password);

            RefreshUsersCache();
        }

        public void ChangeEmail(IUserIdentity user, string newEmail)
        {
            var userRaw = GetCachedUserRawData(user);
            GetAccountProvider(user).ChangeEmail(userRaw, newEmail);

            RefreshUsersCache();
        }

        public void ChangeFullName(IUserIdentity user, string newFullName)
        {
            var userRaw = GetCachedUserRawData(user);
            GetAccountProvider(user).ChangeFullName(userRaw, newFullName);

            RefreshUsersCache();
        }

        private IAccountProvider GetAccountProviderByOrigin(string originName)
        {
            // TryGetValue throws ArgumentNullException for a null origin name.
            if (_accountProviders.TryGetValue(originName, out var provider))
            {
                return provider;
            }

            // An unknown origin is logged and then surfaces to every public caller as
            // NotImplementedException.
            _logger.Warn($"Account provider for account system '{originName}' not found.");
            throw new NotImplementedException(string.Format(LocalizationResources.Error.ERR_MSG_ACCOUNT_PROVIDER_NOT_FOUND, originName));
        }

        private IAccountProvider GetAccountProvider(IUserIdentity user)
        {
            return GetAccountProviderByOrigin(user.OriginSystem);
        }

        private void RaiseUserAddedEvent(UserAddedEventArgs userAddedArgs)
        {
            var rawUser = userAddedArgs.User;
            // Null-conditional access lets a null raw user through, producing an identity with
            // null fields instead of throwing.
            var userIdentity = new InternalUserIdentity(rawUser?.Id, rawUser?.Name, rawUser?.OriginSystem);

            UpdateUsersCacheIfUserNotFound(userIdentity);

            // Subscribers get the internal identity together with the provider's original
            // password.
            var eventArgs = new UserAddedEventArgs(userIdentity, userAddedArgs.Password);
            UserAdded?.Invoke(eventArgs);
        }

        private void RaiseUserChangedEvent(UserChangedArgs<IUserIdentity> userChangedArgs)
        {
            var rawUser = userChangedArgs.User;
            // Unlike the added handler, this one rebuilds the whole cache unconditionally, because
            // a change can alter a cached name or email.
            var userIdentity = new InternalUserIdentity(rawUser.Id, rawUser.Name, rawUser.OriginSystem);

            RefreshUsersCache();

            UserChanged?.Invoke(new UserChangedArgs<IUserIdentity>(userIdentity, userChangedArgs.OldName, userChangedArgs.NewPassword));
        }

        private void RaiseUserRemovedEvent(UserRemovedEventArgs userRemovedArgs)
        {
            var rawUser = userRemovedArgs.User;
            var userIdentity = new InternalUserIdentity(rawUser.Id, rawUser.Name, rawUser.OriginSystem);
            // The cache is left unchanged here.
            var eventArgs = new UserRemovedEventArgs(userIdentity);

            UserRemoved?.Invoke(eventArgs);
        }

        private InternalUserIdentity ConvertUserRawToInternal(AccountProvider.Models.User user)
        {
            // Id becomes the internal GUID, and the provider's own ID is kept in ExternalId.
            return new InternalUserIdentity(user.Id, user.Name, user.OriginSystem)
            {
                FullName = user.FullName,
                Email = user.Email,
                Domain = user.Domain
            };
        }

        /// <summary>
        /// Restores the provider's own ID from ExternalId. Only FullName and Email are copied back,
        /// not Domain.
        /// </summary>
        private AccountProvider.Models.User ConvertInternalUserToRaw(InternalUserIdentity userInternal)
        {
            return new AccountProvider.Models.User(userInternal.ExternalId, userInternal.Name, userInternal.OriginSystem)
            {
                FullName = userInternal.FullName,
                Email = userInternal.Email
            };
        }

        private AccountProvider.Models.User GetCachedUserRawData(IUserIdentity userIdentity)
        {
            var user = _usersCache.GetItem(userIdentity.Id);
            if (user == null)
            {
                var errMsg = $"User '{userIdentity.Name}' was not found. [UserId: {userIdentity.Id}, Origin: {userIdentity.OriginSystem}]";
                _logger.Warn(errMsg);
                throw new ArgumentException(string.Format(LocalizationResources.Error.ERR_MSG_USER_NOT_FOUND, userIdentity.Name));
            }
            // string.Equals compares the origin names ordinally and case-sensitively.
            if (!user.OriginSystem.Equals(userIdentity.OriginSystem))
            {
                var errMsg = $"Invalid user identity of user '{user.Name}' (ID: '{userIdentity.Id}'). " +
                    $"Expected user from '{user.OriginSystem}' account system, but current user identity use '{userIdentity.OriginSystem}' user.";

                _logger.Warn(errMsg);
                throw new ArgumentException(string.Format(LocalizationResources.Error.ERR_MSG_INVALID_USER_IDENTITY, user.Name, userIdentity.Id, user.OriginSystem, userIdentity.OriginSystem));
            }

            return ConvertInternalUserToRaw(user);
        }

        /// <summary>
        /// Replaces the whole dictionary through the ref parameter instead of merging. If one
        /// provider lists the same external ID twice, the two users get equal internal IDs and
        /// ToDictionary throws ArgumentException.
        /// </summary>
        private void DoUpdateCacheItems(ref ConcurrentDictionary<string, InternalUserIdentity> rawItems)
        {
            var items = GetUsersRaw().Select(ConvertUserRawToInternal);
            rawItems = new ConcurrentDictionary<string, InternalUserIdentity>(items.ToDictionary(p => p.Id, p => p));
        }

        private void UpdateUsersCacheIfUserNotFound(IUserIdentity userIdentity)
        {
            // Skips the full rebuild, which queries every provider, when the internal ID is
            // already cached.
            if (UserExistsInCache(userIdentity))
            {
                return;
            }

            RefreshUsersCache();
        }

        private void RefreshUsersCache()
        {
            // Every write path and the added and changed handlers route through here, so each one
            // costs a full query of all providers.
            _usersCache.Refresh(forceRefresh: true, updateSync: true);
        }

        private bool UserExistsInCache(IUserIdentity userIdentity)
        {
            return _usersCache.GetItem(userIdentity.Id) != null;
        }

        private IEnumerable<AccountProvider.Models.User> GetUsersRaw()
        {
            // The result is lazy, and providers are queried only when DoUpdateCacheItems
            // enumerates it.
            return _accountProviders.SelectMany(p => p.Value.GetUsers());
        }

        private UserAuthenticationContext ReplaceRawUserToInternal(UserAuthenticationContext sourceAuthContext)
        {
            // Authenticate returns before reaching this point when the user is null, so this guard
            // covers other callers only.
            if (sourceAuthContext.User == null)
            {
                throw new ArgumentException("User object is null");
            }

            return new UserAuthenticationContext(
                sourceAuthContext.Successfully,
                GetUser(sourceAuthContext.User.Name, sourceAuthContext.User.OriginSystem),
                sourceAuthContext.ErrorMessage);
        }
    }

    /// <summary>
    /// Replaces the provider's ID with a GUID derived from the external ID concatenated with the
    /// origin name. For example, external ID "42" from origin "A" hashes the string "42A", so the
    /// same external ID in two providers gives two different internal IDs.
    /// </summary>
    public class InternalUserIdentity : AccountProvider.Models.User
    {
        public string ExternalId { get; }

        /// <summary>
        /// The constructor is internal, so only this assembly can create identities.
        /// </summary>
        internal InternalUserIdentity(string externalId, string name, string originName) : base(GenerateInternalUserId(externalId, originName), name, originName)
        {
            ExternalId = externalId;
        }

        private static string GenerateInternalUserId(string externalId, string originName)
        {
            return GuidHelper.GetGuid(externalId + originName).ToString();
        }

        /// <summary>
        /// Equality uses only Id, so two identities for the same external ID and origin are equal
        /// even if their names or emails differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherUser = obj as InternalUserIdentity;
            if (otherUser == null)
            {
                return false;
            }

            return otherUser.Id == Id;
        }

        /// <summary>
        /// Hashing Id keeps this consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
