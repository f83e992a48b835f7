/*
 * Plain data carriers for the account layer: a User filled in by an account provider, the fields a
 * caller gives to create an account, the outcome of a sign-in, and the payloads of the added,
 * changed and removed events. The Id, Name and OriginSystem of a User are fixed when it is
 * constructed, while its full name, e-mail and domain stay settable.
 */
using UserManagement.DTO;

namespace AccountProvider.Models
{
    public class User : IUserIdentity
    {
        public User(string id, string name, string originSystem)
        {
            Id = id;
            Name = name;
            OriginSystem = originSystem;
        }

        public string Id { get; }
        public string Name { get; }
        public string OriginSystem { get; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Domain { get; set; }
    }

    public class UserCreationContext
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string OriginSystem { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

    public class UserAuthenticationContext
    {
        public UserAuthenticationContext(bool successfully, User user, string errorMessage)
        {
            Successfully = successfully;
            User = user;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Success form, with an empty string as the error message.
        /// </summary>
        public UserAuthenticationContext(User user) : this(true, user, string.Empty)
        {
        }

        /// <summary>
        /// Failure form, with no user and only the message to report.
        /// </summary>
        public UserAuthenticationContext(string errorMessage) : this(false, null, errorMessage)
        {
        }

        public bool Successfully { get; }
        public User User { get; }
        public string ErrorMessage { get; }
    }

    public class UserAddedEventArgs
    {
        /// <summary>
        /// Password is the one given when the account was created, in plain form.
        /// </summary>
        public UserAddedEventArgs(User user, string password)
        {
            User = user;
            Password = password;
        }

        public User User { get; }
        public string Password { get; }
    }

    /// <summary>
    /// OldName is null when only the password changed; a rename passes the previous name, as
    /// WindowsAccountProvider.ChangeUsername does.
    /// </summary>
    public class UserChangedArgs<T> where T : IUserIdentity
    {
        public UserChangedArgs(T user, string oldName, string newPassword)
        {
            User = user;
            OldName = oldName;
            NewPassword = newPassword;
        }

        public T User { get; }
        public string OldName { get; }
        public string NewPassword { get; }
    }

    public class UserRemovedEventArgs
    {
        public UserRemovedEventArgs(IUserIdentity user)
        {
            User = user;
        }

        public IUserIdentity User { get; }
    }
}
