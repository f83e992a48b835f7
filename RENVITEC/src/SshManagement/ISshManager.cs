/*
 * Public entry point to read SSH settings and allowed users, and to apply changes.
 */
namespace SshManagement;

public interface ISshManager
{
    Task<SshSettings> GetSshSettingsAsync();
    Task<HashSet<string>> GetSshAccessAllowedUsersAsync();
    Task ChangeSshSettingsAsync(SshConfig config);
}
