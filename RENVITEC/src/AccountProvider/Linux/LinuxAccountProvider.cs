/*
 * Manages the host's Linux accounts through a process-wide PAM utility singleton and OS service
 * calls, and maps each PAM account record to a User tagged with the "linux" origin and the current
 * host name. Lookups, authentication, creation and password, email and full-name changes go
 * through PAM. Removal and renaming go through OsServices. After creation, password changes,
 * renames and removals succeed, the provider raises UserAdded, UserChanged or UserRemoved; email
 * and full-name changes raise no event. GetUsers, Authenticate and RemoveUser report failures as
 * empty, error-carrying or false results, while the other operations log failures and throw
 * localized exceptions.
 */
using UserManagement.DTO;
using System.Collections.Generic;
using AccountProvider.Models;
using System;
using AccountProvider.Exceptions;
using NLog;
using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Linux;
using DraroVia.Utils.Linux.Pam;
using DraroVia.Utils.Linux.Pam.Interop;
using System.Linq;
using LocErrors = AccountProvider.Linux.LocalizationResources.Error;

namespace AccountProvider.Linux
{
    public class LinuxAccountProvider: IAccountProvider
    {
        /// <summary>
        /// Supplies the host name written into each converted User's Domain; it is queried on every
        /// conversion, not cached.
        /// </summary>
        private readonly IHostDataProvider _hostDataProvider;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Matched by exact, case-sensitive string equality in GetUser(string, string), so an
        /// origin of "Linux" is rejected.
        /// </summary>
        public string OriginName { get { return AccountProviderDescriptor.OriginSystem; } }

        public LinuxAccountProvider(IHostDataProvider hostDataProvider)
        {
            _hostDataProvider = hostDataProvider;
        }

        public User GetUser(IUserIdentity user)
        {
            // Delegates to the origin-checked overload, so an identity from another origin throws
            // ArgumentException instead of returning null.
            return GetUser(user.Name, user.OriginSystem);
        }

        public User GetUser(string userName, string originSystem)
        {
            // Check origin for requeted user
            if (originSystem != OriginName)
            {
                _logger.Warn($"Invalid user identity. Expected user from '{OriginName}' account system, but current user identity use '{originSystem}' user.");
                // The localized message takes the expected origin as {0} and the supplied origin
                // as {1}.
                throw new ArgumentException(string.Format(LocErrors.ERR_MSG_INVALID_USER_IDENTITY, OriginName, originSystem));
            }

            // Once the origin matches, the lookup uses only the name; null means PAM has no such
            // account.
            return GetUser(userName);
        }

        public IEnumerable<User> GetUsers()
        {
            try
            {
                var pamUtils = Singleton<PamUtilsManager>.Instance;
                var usersInfo = pamUtils.GetUsersInfo();
                // A null result from PAM yields an empty sequence. ToList forces conversion,
                // including one host-name query per user, to run inside the try, so its exceptions
                // are caught below.
                return usersInfo?.Select(p => ConvertAccountInfoToUser(p)).ToList() ?? Enumerable.Empty<User>();
            }
            catch(Exception e)
            {
                _logger.Error($"PAM error: {e.Message}");
                _logger.Trace($"PAM Stack trace: {e.StackTrace}");

                // Any failure, in PAM or in conversion, is reported as no users, so callers cannot
                // tell an error from an empty system.
                return Enumerable.Empty<User>();
            }
        }

        public UserAuthenticationContext Authenticate(IAuthenticationData authenticationData)
        {
            _logger.Info($"Start authenticate user '{authenticationData.Username}'");

            try
            {
                // A null account means the credentials were rejected, with the reason in
                // errorMessage.
                var user = Singleton<PamUtilsManager>.Instance.AuthenticateUser(authenticationData.Username, authenticationData.Password, out var errorMessage);
                if (user == null)
                {
                    _logger.Error($"Authentication user '{authenticationData.Username}' failed. Error: {errorMessage}");
                    return new UserAuthenticationContext(errorMessage);
                }

                _logger.Info($"User '{authenticationData.Username}' authenticated successfully");

                return new UserAuthenticationContext(user: ConvertAccountInfoToUser(user));
            }
            catch (Exception e)
            {
                _logger.Error($"Authentication error: {e.Message}");

                _logger.Debug($"Authentication error stack trace: {e.StackTrace}");

                // Exceptions do not propagate; they become a failed context that carries the
                // exception message.
                return new UserAuthenticationContext(errorMessage: e.Message);
            }
        }

        public User CreateUser(UserCreationContext creationContext)
        {
            _logger.Info($"Begin user creation... [Username = '{creationContext.Username}']");

            var username = creationContext.Username;

            // Throws UserNameDuplicateException when the name is in the OS user list, before PAM
            // is called.
            ValidateUserName(creationContext.Username);

            // Second duplicate check, by PAM lookup; a match also throws
            // UserNameDuplicateException.
            var user = GetUser(username);
            if (user != null)
            {
                _logger.Warn($"User already exists. [Username = '{user.Name}']");
                throw new UserNameDuplicateException(string.Format(LocErrors.ERR_MSG_USER_NAME_EXISTS, user.Name));
            }

            try
            {
                // Only UsernameInUseException is caught below. Any other exception from adding the
                // user propagates unchanged, and no UserAdded event is raised.
                Singleton<PamUtilsManager>.Instance.AddUser(username: creationContext.Username, password: creationContext.Password, fullName: creationContext.FullName, email: creationContext.Email);
            }
            catch (UsernameInUseException e)
            {
                _logger.Warn($"User creation failed. [Username = '{username}', ErrorMessage: '{e.Message}']");
                // The PAM exception is replaced by a plain Exception with the localized in-use
                // message; the original message is only logged.
                throw new Exception(string.Format(LocErrors.ERR_MSG_USER_NAME_IN_USE));
            }

            // Reads the account back so the returned User has the system-assigned id; null here
            // means the add did not take effect.
            var newUser = GetUser(username);

            if (newUser == null)
            {
                _logger.Warn($"User creation failed. [Username = '{username}']");
                throw new Exception(string.Format(LocErrors.ERR_MSG_USER_CREATION_FAILED, username));
            }

            _logger.Info($"User creation success... [Username = '{newUser.Name}', Id = '{newUser.Id}']");
            // Subscribers receive the plain-text password, only after the new account has been
            // read back.
            RaiseUserAddedEvent(newUser, creationContext.Password);
            return newUser;
        }

        public bool RemoveUser(IUserIdentity user)
        {
            _logger.Info($"Begin user deletion... [Username = '{user.Name}']");

            // Existence goes through GetUser(IUserIdentity), so an identity from another origin
            // throws ArgumentException here instead of returning false.
            if (!UserExists(user))
            {
                _logger.Info($"User not exists. [Username = '{user.Name}']");
                return false;
            }

            try
            {
                // Removes the account and its home directory by name; the identity's Id is not
                // used.
                OsServices.RemoveUserWithHomeDirectory(user.Name);
                _logger.Info($"User '{user.Name}' was successfully removed.");

                // The handler runs inside the try, so a handler exception is caught and the method
                // returns false even though the account is already gone.
                RaiseUserRemovedEvent(user);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"Removing user error. [Message: {e.Message}]");
                _logger.Debug($"StackTrace: {e.StackTrace}");
            }

            return false;
        }

        public void ChangePassword(IUserIdentity user, string oldPassword, string newPassword)
        {
            _logger.Info($"ChangePassword started [Name:'{user.Name}']");

            try
            {
                // The old password goes to PAM as well; any failure, such as a wrong old password,
                // surfaces as a plain Exception with the localized message.
                Singleton<PamUtilsManager>.Instance.ChangeUserPassword(user.Name, oldPassword, newPassword);
                _logger.Info($"User password changed successfully. [Username: {user.Name}, Id: {user.Id}. Origin: {user.OriginSystem}]");
                // oldName is null because the name does not change. Raising the event inside the
                // try means a handler exception is also rethrown as a password-change failure.
                RaiseUserChangedEvent(user, null, newPassword);
            }
            catch (Exception e)
            {
                _logger.Warn($"Failed to change user password. [Username: '{user.Name}', Error: {e.Message}]");
                throw new Exception(string.Format(LocErrors.ERR_MSG_CHANGE_PASSWORD_FAILED, user.Name));
            }

            _logger.Info($"User passwod changed... [Username: {user.Name}]");
            _logger.Info($"ChangePassword completed successfully [Name:'{user.Name}']");
        }

        /// <summary>
        /// Sets the password without the old one; otherwise it behaves like the three-argument
        /// overload.
        /// </summary>
        [Obsolete]
        public void ChangePassword(IUserIdentity user, string newPassword)
        {
            _logger.Info($"ChangePassword started [Name:'{user.Name}']");

            try
            {
                Singleton<PamUtilsManager>.Instance.ChangeUserPassword(user.Name, newPassword);
                _logger.Info($"User password changed successfully. [Username: {user.Name}, Id: {user.Id}. Origin: {user.OriginSystem}]");
                RaiseUserChangedEvent(user, null, newPassword);
            }
            catch (Exception e)
            {
                _logger.Warn($"Failed to change user password. [Username: '{user.Name}', Error: {e.Message}]");
                throw new Exception(string.Format(LocErrors.ERR_MSG_CHANGE_PASSWORD_FAILED, user.Name));
            }

            _logger.Info($"User passwod changed... [Username: {user.Name}]");
            _logger.Info($"ChangePassword completed successfully [Name:'{user.Name}']");
        }

        public void ChangeUsername(IUserIdentity user, string newName, string password)
        {
            // The same name is a no-op with a warning, so there is no validation, no rename and no
            // event.
            if (user.Name == newName)
            {
                _logger.Warn($"Username '{user.Name}' has not been changed.");
                return;
            }

            // Same two duplicate checks as CreateUser: first the OS user list, then the PAM
            // lookup.
            ValidateUserName(newName);

            var userWithExistingName = GetUser(newName);
            if (userWithExistingName != null)
            {
                _logger.Warn($"User already exists. [Username = '{userWithExistingName.Name}']");
                throw new UserNameDuplicateException(string.Format(LocErrors.ERR_MSG_USER_NAME_EXISTS, userWithExistingName.Name));
            }

            try
            {
                // Renames the account and its group by name. The lookup below confirms that the
                // new name resolves before the event is raised.
                OsServices.ChangeUsernameAndGroupByName(user.Name, newName);

                var updatedUser = GetUser(newName);

                if (updatedUser == null)
                {
                    throw new Exception("User not found after renaming.");
                }

                // The event carries the renamed user and the old name, so handlers can map old to
                // new. The password is passed on as given.
                RaiseUserChangedEvent(updatedUser, user.Name, password);
            }
            catch (Exception e)
            {
                _logger.Warn($"Failed to change username from '{user.Name}' to '{newName}'.");
                _logger.Debug($"Failed to change username: {e.Message}. {e.StackTrace}");

                // Every failure in the try, including the not-found check or a handler exception,
                // ends as this localized rename error, and the OS rename may already have happened
                // by then.
                throw new Exception(string.Format(LocErrors.ERR_MSG_CHANGE_USER_NAME_FAILED, user.Name, newName));
            }
        }

        public void ChangeEmail(IUserIdentity user, string newEmail)
        {
            _logger.Info($"ChangeEmail started [Name:'{user.Name}']");

            try
            {
                // Unlike the password and name changes, this raises no UserChanged event.
                Singleton<PamUtilsManager>.Instance.ChangeEmail(user.Name, newEmail);
            }
            catch (Exception e)
            {
                _logger.Warn($"Failed to change user email. [Username: '{user.Name}', Email: '{newEmail}', Error: {e.Message}]");
                throw new Exception(string.Format(LocErrors.ERR_MSG_CHANGE_EMAIL_FAILED, user.Name));
            }

            _logger.Info($"ChangeEmail completed successfully [Name:'{user.Name}']");
        }

        public void ChangeFullName(IUserIdentity user, string newFullName)
        {
            _logger.Info($"ChangeFullName started [Name:'{user.Name}']");

            try
            {
                // As in ChangeEmail, a failure is rethrown with a localized message and no event
                // is raised.
                Singleton<PamUtilsManager>.Instance.ChangeFullName(user.Name, newFullName);
            }
            catch (Exception e)
            {
                _logger.Warn($"Failed to change user full name. [Username: '{user.Name}', FullName: '{newFullName}', Error: {e.Message}]");
                throw new Exception(string.Format(LocErrors.ERR_MSG_CHANGE_FULL_NAME_FAILED, user.Name));
            }

            _logger.Info($"ChangeFullName completed successfully [Name:'{user.Name}']");
        }

        /// <summary>
        /// Получение данных о пользователе.
        /// </summary>
        /// <param name="username">Имя пользователе.</param>
        public User GetUser(string username)
        {
            // Looks up by name only, with no origin check; CreateUser and ChangeUsername use this
            // for their duplicate and read-back checks.
            var accountInfo = Singleton<PamUtilsManager>.Instance.GetUserInfo(username);
            if (accountInfo == null)
            {
                return null;
            }

            return ConvertAccountInfoToUser(accountInfo);
        }

        /// <summary>
        /// Удостовериться, что пользователь с таким именем не существует.
        /// </summary>
        private void ValidateUserName(string username)
        {
            // Checks for the name in the OS user list with exact matching. This runs before the
            // PAM lookup in CreateUser and ChangeUsername.
            var existingUsers = OsServices.GetExistingUsers();

            if (existingUsers.Contains(username))
            {
                _logger.Error(string.Format(LocErrors.ERR_MSG_USER_NAME_EXISTS, username));
                throw new UserNameDuplicateException(string.Format(LocErrors.ERR_MSG_USER_NAME_EXISTS, username));
            }
        }

        private User ConvertAccountInfoToUser(AccountInfo userInfo)
        {
            // The numeric UserID becomes the string Id, and Domain is filled from the host data
            // provider on each conversion.
            return new User(userInfo.UserID.ToString(), userInfo.Username, OriginName)
            {
                Email = userInfo.Email,
                FullName = userInfo.FullName,
                Domain = _hostDataProvider.GetHostName()
            };
        }

        private bool UserExists(IUserIdentity user)
        {
            return GetUser(user) != null;
        }

        private void RaiseUserAddedEvent(User user, string password)
        {
            var args = new UserAddedEventArgs(user, password);
            // Handlers run synchronously. CreateUser raises this outside its try, so a handler
            // exception reaches the caller even though the account was created.
            UserAdded?.Invoke(args);
        }

        private void RaiseUserChangedEvent(IUserIdentity user, string oldName, string newPassword)
        {
            var args = new UserChangedArgs<IUserIdentity>(user, oldName, newPassword);
            // oldName is null for password changes and holds the previous name for renames.
            UserChanged?.Invoke(args);
        }

        private void RaiseUserRemovedEvent(IUserIdentity user)
        {
            var args = new UserRemovedEventArgs(user);
            UserRemoved?.Invoke(args);
        }

        /// <summary>
        /// Raised by CreateUser; UserChanged by both ChangePassword overloads and ChangeUsername;
        /// UserRemoved by RemoveUser, each after its change succeeds.
        /// </summary>
        public event Action<UserAddedEventArgs> UserAdded;

        public event Action<UserChangedArgs<IUserIdentity>> UserChanged;

        public event Action<UserRemovedEventArgs> UserRemoved;
    }
}
