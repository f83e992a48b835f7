/*
 * Manages accounts over PamUtils and keeps each user's full name and e-mail in the GECOS field.
 * Adding a user checks that the name is free, creates the account with its password, then writes
 * GECOS. Changing one of the two fields reads the account first and rewrites both.
 */
using System;
using System.Collections.Generic;
using DraroVia.Utils.Linux.Pam.Interop;

namespace DraroVia.Utils.Linux.Pam
{
    public class UsernameInUseException : Exception
    {
        public UsernameInUseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Linux accounts through <see cref="PamUtils"/>; the full name and e-mail live in the GECOS field (name and "other").
    /// </summary>
    public class PamUtilsManager
    {
        public IEnumerable<AccountInfo> GetUsersInfo() => PamUtils.GetUsersInfo();

        public AccountInfo GetUserInfo(string username) => PamUtils.GetUserInfo(username);

        public AccountInfo AuthenticateUser(string username, string password, out string errorMessage)
            => PamUtils.AuthenticateUser(username, password, out errorMessage);

        public void AddUser(string username, string password, string fullName, string email)
        {
            // A taken name throws before anything is created.
            if (PamUtils.GetUserInfo(username) != null)
                throw new UsernameInUseException($"User name '{username}' is in use.");

            PamUtils.AddUser(username, password);
            SetGecos(username, fullName, email);
        }

        public void ChangeUserPassword(string username, string oldPassword, string newPassword)
            => PamUtils.UpdateUserPassword(username, oldPassword, newPassword, true);

        /// <summary>
        /// Skips the old-password check and sets the new password directly.
        /// </summary>
        public void ChangeUserPassword(string username, string newPassword)
            => PamUtils.UpdateUserPassword(username, null, newPassword, false);

        public void ChangeEmail(string username, string email) => SetGecos(username, GetExistingUser(username).FullName, email);

        public void ChangeFullName(string username, string fullName) => SetGecos(username, fullName, GetExistingUser(username).Email);

        /// <summary>
        /// Throws ArgumentException for an unknown user instead of returning null.
        /// </summary>
        private static AccountInfo GetExistingUser(string username)
            => PamUtils.GetUserInfo(username) ?? throw new ArgumentException($"User '{username}' was not found.");

        private static void SetGecos(string username, string fullName, string email)
            => ShellHelper.ExecuteCommand("usermod", "-c", $"{fullName},,,,{email}", username);
    }
}
