using DraroVia.Common.Authentication.DTO;
using System;
using System.Collections.Generic;

namespace DraroVia.Common.Authentication.AccountProviders
{
    /// <summary>
    /// User account provider for system users
    /// </summary>
    public interface ISystemAccountProvider
    {
        /// <summary>
        /// Handlers get the user re-read after the update. LinuxAccountProvider raises this
        /// synchronously on the calling thread, so an exception from a handler surfaces from
        /// UpdateUserPassword.
        /// </summary>
        event EventHandler<DtoUser> UserPasswordUpdated;

        /// <summary>
        /// Gets user info by the username
        /// </summary>
        /// <param name="username">System username</param>
        DtoUser GetUserInfo(string username);

        /// <summary>
        /// Gets all users on the system
        /// </summary>
        /// <returns></returns>
        IEnumerable<DtoUser> GetUsersInfo();

        /// <summary>
        /// Checks the user login and password
        /// </summary>
        /// <param name="username">System username</param>
        /// <param name="password">System password</param>
        /// <param name="errorMessage">Detailed error message</param>
        DtoUser AuthenticateUser(string username, string password, out string errorMessage);

        /// <summary>
        /// Checks the user login and OTP
        /// </summary>
        DtoUser AuthenticateUserWithOTP(string username, string oneTimePassword, out string errorMessage);

        /// <summary>
        /// Tries to create new user on the system
        /// </summary>
        /// <returns></returns>
        bool TryAddUser(string username, string password, out DtoUser userInfo);

        /// <summary>
        /// Updates user password
        /// </summary>
        /// <param name="username">User name</param>
        /// <param name="oldPassword">Old password</param>
        /// <param name="newPassword">New password</param>
        /// <param name="checkOldPassword">Should check old password</param>
        void UpdateUserPassword(string username, string oldPassword, string newPassword, bool checkOldPassword);
    }
}
