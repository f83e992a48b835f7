using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Utils.Linux
{
    /// <summary>
    /// Operating-system services of a Linux appliance (systemd via systemctl, Samba user shares).
    /// </summary>
    public static partial class OsServices
    {
        private const string SshServiceName = "ssh";

        /// <summary>
        /// Whether the SSH service is enabled and running.
        /// </summary>
        public static bool GetSshServiceState()
        {
            // Both must hold, since a unit can be running without being enabled, or be enabled yet
            // stopped.
            return IsSshEnabled() && IsServiceActive(SshServiceName);
        }

        /// <summary>
        /// Enables and starts, or disables and stops, the SSH service.
        /// </summary>
        public static void SetSshServiceState(bool enable)
        {
            if (enable)
            {
                // A masked unit cannot be enabled, so unmasking comes first.
                UnmaskSSH();
                EnableSSH();
            }
            else
            {
                // --now also stops the running service.
                DisableSSH();
            }
        }

        public static bool IsSshEnabled()
        {
            // is-enabled exits non-zero when the unit is not enabled, hence no exit-code check.
            // States such as "static" count as not enabled.
            return ShellHelper.CreateCommand("systemctl", "is-enabled", SshServiceName)
                .SetCheckExitCode(false).Execute().Output.Trim() == "enabled";
        }

        public static void EnableSSH()
        {
            // --now starts the service as well as enabling it.
            ShellHelper.ExecuteCommand("systemctl", "enable", "--now", SshServiceName);
        }

        public static void DisableSSH()
        {
            ShellHelper.ExecuteCommand("systemctl", "disable", "--now", SshServiceName);
        }

        public static void UnmaskSSH()
        {
            ShellHelper.ExecuteCommand("systemctl", "unmask", SshServiceName);
        }

        public static void StartSSH()
        {
            ShellHelper.ExecuteCommand("systemctl", "start", SshServiceName);
        }

        public static void RestartSSH()
        {
            ShellHelper.ExecuteCommand("systemctl", "restart", SshServiceName);
        }

        /// <summary>
        /// Shares <paramref name="folderPath"/> over SMB as <paramref name="shareName"/> with full access for
        /// <paramref name="username"/>, whose Samba password is set to <paramref name="password"/>.
        /// </summary>
        public static void ShareFolder(string shareName, string folderPath, string username, string password)
        {
            // -s reads the password from standard input, once and again as confirmation, hence two
            // inputs.
            ShellHelper.CreateCommand("smbpasswd", "-s", "-a", username).AddInput(password).AddInput(password).Execute();
            // Arguments are the share name, the path, a comment (the share name again), an ACL
            // giving the user full access, and guests refused.
            ShellHelper.ExecuteCommand("net usershare add", shareName, folderPath, shareName, username + ":F", "guest_ok=n");
        }

        /// <summary>
        /// Deletes the user account with its home directory.
        /// </summary>
        public static void RemoveUserWithHomeDirectory(string username)
        {
            // -r also removes the home directory and mail spool.
            ShellHelper.ExecuteCommand("userdel", "-r", username);
        }

        /// <summary>
        /// Renames the user account and its primary group of the same name.
        /// </summary>
        public static void ChangeUsernameAndGroupByName(string username, string newUsername)
        {
            // usermod renames only the account; the group keeps the old name until groupmod
            // renames it.
            ShellHelper.ExecuteCommand("usermod", "-l", newUsername, username);
            ShellHelper.ExecuteCommand("groupmod", "-n", newUsername, username);
        }

        /// <summary>
        /// Names of all user accounts.
        /// </summary>
        public static IEnumerable<string> GetExistingUsers()
        {
            // ToList returns a snapshot rather than a lazy query.
            return Pam.PamUtils.GetUsersInfo().Select(p => p.Username).ToList();
        }

        private static bool IsServiceActive(string serviceName)
        {
            // Only "active" counts; states such as "activating" or "failed" count as not running.
            return ShellHelper.CreateCommand("systemctl", "is-active", serviceName)
                .SetCheckExitCode(false).Execute().Output.Trim() == "active";
        }
    }
}
