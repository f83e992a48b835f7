/*
 * Declares the operating-system operations for the SSH service: state queries, service control and
 * per-user connection permissions.
 */
namespace SshManagement;

internal interface ISshConfigurator
{
    Task<SshSettings> GetSshInfoAsync();
    void UnmaskSSH();
    void StartSSH();
    void RestartSSH();
    void EnableSSH();
    void DisableSSH();
    Task AllowConnectUserSSH(string username);
    void ForbidConnectUserSSH(string username);
    Task<HashSet<string>> GetSshAccessAllowedUsersAsync();
}
