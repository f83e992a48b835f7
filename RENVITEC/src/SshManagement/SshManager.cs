/*
 * Applies requested SSH changes through an ISshConfigurator and writes a log message around each
 * operation. A change runs in a fixed order: the optional service action, then each user to allow,
 * then each user to forbid. It finishes with a restart when user lists were given and the service
 * reports as enabled. Reads of settings and allowed users pass straight through to the
 * configurator.
 */
using NLog;
using DraroVia.Common.Log;

namespace SshManagement;

internal class SshManager : ISshManager
{
    private ILogger _logger = PlatformLogManager.GetDefaultLogger();
    private ISshConfigurator _sshConfigurator;
    
    internal SshManager(ISshConfigurator sshConfigurator)
    {
        _sshConfigurator = sshConfigurator;
    }
    
    public Task<SshSettings> GetSshSettingsAsync()
    {
        return _sshConfigurator.GetSshInfoAsync();
    }

    public Task<HashSet<string>> GetSshAccessAllowedUsersAsync()
    {
        return _sshConfigurator.GetSshAccessAllowedUsersAsync();
    }

    public async Task ChangeSshSettingsAsync(SshConfig config)
    {
        _logger.Info("SSH settings changing...");
        if (config.StateAction.HasValue)
        {
            switch (config.StateAction.Value)
            {
                case ServiceStateAction.Disable:
                    DisableSSH();
                    break;
                case ServiceStateAction.Enable:
                    EnableSSH();
                    break;
                case ServiceStateAction.Unmask:
                    UnmaskSSH();
                    break;
                case ServiceStateAction.Start:
                    StartSSH();
                    break;
                default:
                    // Reached only by values outside the four named members, such as a cast
                    // integer; it throws before any user is changed.
                    throw new NotImplementedException($"Action for '{config.StateAction.Value}' not implemented.");
            }
        }

        bool isChanged = false;
        // A non-null list counts as a change even when it is empty. With SshConfig's default empty
        // lists, isChanged becomes true and a restart follows whenever the service is enabled.
        if (config.AllowNewUsers is not null)
        {
            foreach (var username in config.AllowNewUsers)
            {
                // Users are granted one at a time; each write completes before the next starts.
                await AllowConnectUserViaSSHAsync(username);
            }
            
            isChanged = true;
        }

        if (config.ForbidUsers is not null)
        {
            foreach (var username in config.ForbidUsers)
            {
                ForbidConnectUserViaSsh(username);
            }  
            
            isChanged = true;
        }

        if (isChanged)
        {
            await RestartSshIfEnabledAsync();
        }
    }

    /// <summary>
    /// Checks the state after the service action has run, so a Disable in the same request skips
    /// the restart if the state then reads Disabled. Restarting lets the running service pick up
    /// the changed files.
    /// </summary>
    private async Task RestartSshIfEnabledAsync()
    {
        var sshInfo = await GetSshSettingsAsync();
        if (sshInfo?.State == ServiceState.Enabled)
        {
            RestartSSH();
        }
    }
    
    private void EnableSSH()
    {
        _logger.Info("Start enabling SSH.");
        _sshConfigurator.EnableSSH();
        _logger.Info("SSH enabled.");
    }

    private void DisableSSH()
    {
        _logger.Info("Start disabling SSH.");
        _sshConfigurator.DisableSSH();
        _logger.Info("SSH disabled.");
    }

    private void UnmaskSSH()
    {
        _logger.Info("Start unmasking SSH.");
        _sshConfigurator.UnmaskSSH();
        _logger.Info("SSH unmasked.");
    }
    
    private void StartSSH()
    {
        _logger.Info("Starting SSH.");
        _sshConfigurator.StartSSH();
        _logger.Info("SSH started.");
    }

    private void RestartSSH()
    {
        _logger.Info("Restarting SSH.");
        _sshConfigurator.RestartSSH();
        _logger.Info("SSH restarted.");
    }

    private Task AllowConnectUserViaSSHAsync(string username)
    {
        _logger.Info($"Allow user '{username}' to connect via SSH.");
        return _sshConfigurator.AllowConnectUserSSH(username);
    }

    private void ForbidConnectUserViaSsh(string username)
    {
        _logger.Info($"Forbid user '{username}' to connect via SSH.");
        _sshConfigurator.ForbidConnectUserSSH(username);
    }
}
