/*
 * Carries out SSH service control and per-user access on Linux. Service actions go to OsServices,
 * and user changes run as shell commands through BashToShellAdapter. Granting a user writes a
 * one-line AllowUsers file under /etc/ssh/sshd_config.d named after that user, and forbidding the
 * user removes that file. Reading the allowed users greps every AllowUsers line under /etc/ssh, so
 * users listed in other config files are reported too. Each username is checked against a
 * character pattern before it reaches any command.
 */
using System.Text.RegularExpressions;
using NLog;
using DraroVia.Common.Log;
using DraroVia.Utils.Linux;

namespace SshManagement;

internal class LinuxSshConfigurator : ISshConfigurator
{
    private ILogger _logger = PlatformLogManager.GetDefaultLogger();

    private const string SshUserConfigPathTemplate = @"/etc/ssh/sshd_config.d/sshd_config_for_{0}.conf";

    /// <summary>
    /// Allows only letters, digits, '.', '_', '@' and '-', which keeps quotes, spaces, slashes and
    /// shell separators out of the command text and out of the file path built from the name.
    /// </summary>
    private static readonly Regex SafeUsernameRegex = new Regex(@"^[A-Za-z0-9._@-]+$");

    public void DisableSSH()
    {
        OsServices.DisableSSH();
    }

    public void EnableSSH()
    {
        OsServices.EnableSSH();
    }

    public async Task<SshSettings> GetSshInfoAsync()
    {
        // Stays Disabled when the enabled check throws; the allowed users are still read
        // afterwards.
        ServiceState serviceState = ServiceState.Disabled;
        
        try
        {
            serviceState = OsServices.IsSshEnabled() ? 
                            ServiceState.Enabled : ServiceState.Disabled;
        }
        catch (Exception ex)
        {
            _logger.Error($"Get SSH service state error: '{ex.Message}'");
        }

        SshSettings sshInfo = new SshSettings
                                {
                                    State = serviceState, 
                                    AllowedUsers = await GetSshAccessAllowedUsersAsync()
                                }; 
        return sshInfo;
    }

    public void RestartSSH()
    {
        OsServices.RestartSSH();
    }

    public void StartSSH()
    {
        OsServices.StartSSH();
    }

    public void UnmaskSSH()
    {
        OsServices.UnmaskSSH();
    }
        
    public Task AllowConnectUserSSH(string username)
    {
        if (!IsSafeUsername(username))
        {
            return Task.CompletedTask;
        }

        // The single '>' overwrites any existing file for this user, so granting the same user
        // twice still leaves one line.
        string bashCommand = $"echo 'AllowUsers {username}' > {string.Format(SshUserConfigPathTemplate, username)}";
        return BashToShellAdapter.ExecuteBashCommandAsync(bashCommand);
    }
        
    public void ForbidConnectUserSSH(string username)
    {
        if (!IsSafeUsername(username))
        {
            return;
        }

        string bashCommand = $"rm {string.Format(SshUserConfigPathTemplate, username)}";
        BashToShellAdapter.ExecuteBashCommand(bashCommand);

    }

    public async Task<HashSet<string>> GetSshAccessAllowedUsersAsync()
    {
        // Example: lines 'AllowUsers alice' and 'AllowUsers bob carol' come back as 'alice bob
        // carol '. Splitting gives alice, bob, carol and a trailing empty string, which the filter
        // drops, and repeated names collapse to one.
        return (await GetAllowedUsersAsync())
                .GroupBy(p => p)
                .Select(p => p.FirstOrDefault())
                .Where(p => !string.IsNullOrEmpty(p))
                .ToHashSet();
    }

    private async Task<string[]> GetAllowedUsersAsync()
    {
        string bashCommand = $"grep -rh -G 'AllowUsers .*' /etc/ssh/* | cut -d' ' -f2- | tr '\\n' ' '";
        try
        {
            BashToShellAdapter.BashCommandResult cmdResult = await BashToShellAdapter
                                                                .ExecuteBashCommandAsync(bashCommand);
            string result = cmdResult.Result;
            // Any error output or exception yields an empty array, so callers see no allowed users
            // rather than a failure.
            if (!String.IsNullOrEmpty(cmdResult.ErrorMessage))
            {
                _logger.Error($"Get allowed ssh users error: {cmdResult.ErrorMessage}.");
                return Array.Empty<string>();
            }

            return string.IsNullOrEmpty(result) ? Array.Empty<string>() : result.Split(" ");
        }
        catch (Exception ex)
        {
            _logger.Error($"Get allowed ssh users error: {ex.Message}.");
            _logger.Debug($"Stack trace: {ex.StackTrace}");
            return Array.Empty<string>();
        }
    }

    private bool IsSafeUsername(string username)
    {
        if (username is not null && SafeUsernameRegex.IsMatch(username))
        {
            return true;
        }

        _logger.Error($"Invalid ssh user name: '{username}'.");
        return false;
    }
}
