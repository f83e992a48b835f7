/*
 * Declares the contracts for account systems. A provider authenticates, reads, creates, removes
 * and edits the users of one origin and exposes events for added, changed and removed users, and a
 * covariant generic variant fixes the user type. The other interfaces cover an account controller
 * that only authenticates, read-only user lookup, host name lookup, and the credentials and single
 * sign-on data passed to Authenticate.
 */
using AccountProvider.Models;
using UserManagement.DTO;

namespace AccountProvider
{
    /// <summary>
    /// Account system (origin) that owns user accounts.
    /// </summary>
    public interface IAccountProvider
    {
        string OriginName { get; }

        event Action<UserAddedEventArgs> UserAdded;
        event Action<UserChangedArgs<IUserIdentity>> UserChanged;
        event Action<UserRemovedEventArgs> UserRemoved;

        UserAuthenticationContext Authenticate(IAuthenticationData authenticationData);
        User GetUser(IUserIdentity user);
        User GetUser(string userName, string originSystem);
        IEnumerable<User> GetUsers();
        User CreateUser(UserCreationContext creationContext);
        bool RemoveUser(IUserIdentity user);
        void ChangePassword(IUserIdentity user, string oldPassword, string newPassword);
        /// <summary>
        /// Overload without the old password, unlike the one above it, which takes both.
        /// </summary>
        void ChangePassword(IUserIdentity user, string newPassword);
        void ChangeUsername(IUserIdentity user, string newName, string password);
        void ChangeEmail(IUserIdentity user, string newEmail);
        void ChangeFullName(IUserIdentity user, string newFullName);
    }

    /// <summary>
    /// Account provider whose users are of type <typeparamref name="T"/>.
    /// </summary>
    public interface IAccountProvider<out T> : IAccountProvider where T : User
    {
    }

    /// <summary>
    /// Authenticates users of all registered account systems.
    /// </summary>
    public interface IAccountController<out T> where T : IUserIdentity
    {
        UserAuthenticationContext Authenticate(IAuthenticationData authenticationData);
    }

    /// <summary>
    /// Fixes T to IUserIdentity; because T is covariant, a controller of any derived identity type
    /// also converts to IAccountController&lt;IUserIdentity&gt;.
    /// </summary>
    public interface IAccountController : IAccountController<IUserIdentity>
    {
    }

    /// <summary>
    /// Looks users up.
    /// </summary>
    public interface IUserDataProvider
    {
        User GetUser(string userName, string originSystem);
        IEnumerable<User> GetUsers();
    }

    public interface IHostDataProvider
    {
        string GetHostName();
    }

    public interface IAuthenticationData
    {
        string Username { get; }
        string Password { get; }
        string OriginSystem { get; }
        ISingleSignOnData SSOData { get; }
    }

    public interface ISingleSignOnData
    {
        /// <summary>
        /// Single sign-on login data is a read-only map from string keys to string values.
        /// </summary>
        IReadOnlyDictionary<string, string> LoginData { get; }
    }
}
