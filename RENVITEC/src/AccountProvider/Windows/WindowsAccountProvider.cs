/*
 * Manages the local user accounts of this Windows machine through
 * System.DirectoryServices.AccountManagement, acting as the provider for the system origin. Each
 * operation opens its own machine PrincipalContext and disposes of it when done. The private Use
 * helper looks a user up by SAM account name and passes the principal, or null, to a callback;
 * Modify wraps Use and demands that the user exist. Creations, removals, password changes and
 * renames raise the matching event after the directory change succeeds, while e-mail and full-name
 * changes raise no event. Users are returned as User objects whose Id is the SID.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using AccountProvider.Models;
using DraroVia.Common.Log;
using UserManagement.DTO;

namespace AccountProvider.Windows
{
    /// <summary>
    /// Local accounts of this Windows machine.
    /// </summary>
    public class WindowsAccountProvider : IAccountProvider
    {
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public event Action<UserAddedEventArgs> UserAdded;
        public event Action<UserChangedArgs<IUserIdentity>> UserChanged;
        public event Action<UserRemovedEventArgs> UserRemoved;

        /// <summary>
        /// GetUser accepts only users whose origin equals this name.
        /// </summary>
        public string OriginName => AccountProvider.System.AccountProviderDescriptor.OriginSystem;

        public UserAuthenticationContext Authenticate(IAuthenticationData authenticationData)
        {
            using var context = new PrincipalContext(ContextType.Machine);
            // The name and password are checked against the local machine; on failure only a
            // generic message is returned, and the user name is logged.
            if (!context.ValidateCredentials(authenticationData.Username, authenticationData.Password))
            {
                _logger.Warn($"Authentication of user '{authenticationData.Username}' failed.");
                return new UserAuthenticationContext("Invalid user name or password.");
            }

            // The user is read again by name, so the result carries the SID and profile fields.
            return new UserAuthenticationContext(GetUser(authenticationData.Username, OriginName));
        }

        public User GetUser(IUserIdentity user) => GetUser(user.Name, user.OriginSystem);

        public User GetUser(string userName, string originSystem)
        {
            // A user from another account system is rejected with ArgumentException before any
            // lookup.
            if (originSystem != OriginName)
                throw new ArgumentException($"Expected user from '{OriginName}' account system, but got '{originSystem}' user.");

            // Gives null when no local account has that name.
            return Use(userName, p => p == null ? null : Convert(p));
        }

        public IEnumerable<User> GetUsers()
        {
            using var context = new PrincipalContext(ContextType.Machine);
            using var searcher = new PrincipalSearcher(new UserPrincipal(context));
            using var results = searcher.FindAll();
            // Each principal is converted and disposed inside the Select; ToList makes this happen
            // before the results, searcher and context are disposed at the end of the method.
            return results.OfType<UserPrincipal>().Select(p => { using (p) return Convert(p); }).ToList();
        }

        public User CreateUser(UserCreationContext creationContext)
        {
            using (var context = new PrincipalContext(ContextType.Machine))
            using (var principal = new UserPrincipal(context, creationContext.Username, creationContext.Password, true))
            {
                principal.DisplayName = creationContext.FullName;
                principal.EmailAddress = creationContext.Email;
                // The last constructor argument enables the new account, and Save writes it to the
                // machine.
                principal.Save();
            }

            // Read back after the contexts are closed, so the returned User has the SID the
            // machine assigned.
            var user = GetUser(creationContext.Username, OriginName);
            // Subscribers receive the plain password given at creation.
            UserAdded?.Invoke(new UserAddedEventArgs(user, creationContext.Password));
            return user;
        }

        public bool RemoveUser(IUserIdentity user)
        {
            // Delete runs only if the user exists; the returned flag reports whether anything was
            // removed, and the event is raised only in that case.
            var removed = Use(user.Name, p => { p?.Delete(); return p != null; });
            if (removed)
                UserRemoved?.Invoke(new UserRemovedEventArgs(user));
            return removed;
        }

        public void ChangePassword(IUserIdentity user, string oldPassword, string newPassword)
        {
            // The directory call checks the old password; if it throws, no event is raised.
            Modify(user.Name, p => p.ChangePassword(oldPassword, newPassword));
            // OldName is null because the name is unchanged.
            UserChanged?.Invoke(new UserChangedArgs<IUserIdentity>(user, null, newPassword));
        }

        public void ChangePassword(IUserIdentity user, string newPassword)
        {
            // SetPassword replaces the password without needing the old one.
            Modify(user.Name, p => p.SetPassword(newPassword));
            UserChanged?.Invoke(new UserChangedArgs<IUserIdentity>(user, null, newPassword));
        }

        public void ChangeUsername(IUserIdentity user, string newName, string password)
        {
            // The rename goes through the underlying DirectoryEntry; the user is then looked up
            // under the new name for the event, whose OldName is the previous name.
            Modify(user.Name, p => ((DirectoryEntry)p.GetUnderlyingObject()).Rename(newName));
            UserChanged?.Invoke(new UserChangedArgs<IUserIdentity>(GetUser(newName, OriginName), user.Name, password));
        }

        public void ChangeEmail(IUserIdentity user, string newEmail)
        {
            // Save is needed to write the change; setting the property alone changes only the
            // in-memory principal.
            Modify(user.Name, p => { p.EmailAddress = newEmail; p.Save(); });
        }

        public void ChangeFullName(IUserIdentity user, string newFullName)
        {
            Modify(user.Name, p => { p.DisplayName = newFullName; p.Save(); });
        }

        private static void Modify(string userName, Action<UserPrincipal> change)
        {
            // A missing user becomes an ArgumentException; the returned true exists only to
            // satisfy Use's result type.
            Use(userName, p => { change(p ?? throw new ArgumentException($"User '{userName}' was not found.")); return true; });
        }

        private static TResult Use<TResult>(string userName, Func<UserPrincipal, TResult> action)
        {
            using var context = new PrincipalContext(ContextType.Machine);
            // FindByIdentity gives null when no account matches; the principal and context are
            // disposed after the callback returns, so a callback must not keep the principal.
            using var principal = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, userName);
            return action(principal);
        }

        private User Convert(UserPrincipal principal)
        {
            // The SID string becomes the Id, so it does not change on a rename, while Name follows
            // the SAM account name; Domain is the machine name.
            return new User(principal.Sid.Value, principal.SamAccountName, OriginName)
            {
                FullName = principal.DisplayName,
                Email = principal.EmailAddress,
                Domain = Environment.MachineName
            };
        }
    }
}
