using DraroVia.Core.Appliance.Network;
using DraroVia.Core.Appliance.SystemAccounts;
using DraroVia.Core.Appliance.TimeZone;
using DraroVia.Core.ApplianceSettings;
using DraroVia.Common.Services;
using DraroVia.Common.Log;
using DraroVia.Common.Appliance;
using System.Runtime.InteropServices;
using NLog;
using DraroVia.Common.DTO.Appliance;
using DraroVia.Common.Authentication.DTO;
using System.Security.Authentication;
using DraroVia.Common.Authentication.AccountProviders;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraroVia.Core.Services
{
    /// <summary>
    /// Picks the Linux or Windows implementations at construction. On any other OS the network,
    /// time zone, state and SSH members stay null.
    /// </summary>
    internal class PlatformApplianceManagementService : IPlatformApplianceManagementService 
    {
        /// <summary>
        /// Instances of platform services
        /// </summary>
        private INetworkConfiguration _networkConfiguration;
        private ITimeZoneConfiguration _timeZoneConfiguration;
        private IStateServiceManager _stateServiceManager;
        private ISystemAccountProvider _systemAccountManager;
        private ISshServiceManager _sshServiceManager;

        /// <summary>
        ///   Default logger instance.
        /// </summary>
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Create instance of service
        /// </summary>
        /// <returns></returns>
        public static PlatformApplianceManagementService CreateInstance() =>
            new PlatformApplianceManagementService();

        /// <summary>
        /// Constructor.
        /// </summary>
        private PlatformApplianceManagementService()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize instances of platform services
        /// </summary>
        private void Initialize()
        {
            //Let's figure out what type of platform is launched...
            var isLinuxPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            if(isLinuxPlatform)
            {
                _networkConfiguration = new NetworkConfigurationLinux();
                _timeZoneConfiguration = new TimeZoneConfigurationLinux();
                _stateServiceManager = new StateServiceManagerLinux();
                _sshServiceManager = new SshServiceManagerLinux();
            } 
            else if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) 
            {
               _networkConfiguration = new NetworkConfigurationWin();
               _timeZoneConfiguration = new TimeZoneConfigurationWin(); 
               _stateServiceManager = new StateServiceManagerWin();
               _sshServiceManager = new SshServiceManagerWin();
            }

            //Initialize system account manager
            _systemAccountManager = SystemAccountManagerProvider.GetDefaultProvider();
        }

        #region Appliance network settings

        /// <summary>
        /// Current appliance network settings
        /// </summary>
        public NetworkSettings CurrentNetworkSettings
        {
            // Null when no implementation was chosen for the current OS.
            get => _networkConfiguration?.ApplianceSettings;
        }

        /// <summary>
        /// Set new network settings to current appliance
        /// </summary>
        /// <param name="dtoNetworkSettings">Network settings to apply</param>
        public void ChangeNetworkSettings(DtoNetworkSettings dtoNetworkSettings)
        {
            var networkSettings = new NetworkSettings(dtoNetworkSettings);
            // The new settings are applied before the restart is scheduled. The restart is called
            // with no service name and no delay.
            _networkConfiguration.Update(networkSettings);
            RestartService();

        }

        /// <summary>
        /// Restart either the specified service or the entire appliance
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="delayInSec"></param>
        public void RestartService(string serviceName = null, int delayInSec = 0)
        {
            // Seconds to milliseconds, for example 30 gives 30000. Negative values make Task.Delay
            // throw ArgumentOutOfRangeException. Values above 2147483 overflow int.
            var delayInMs = delayInSec * 1000;
            _logger.Warn("The service '{0}' will be restarted in '{1}' seconds", serviceName, delayInSec);
            // The restart runs in the background, so this method returns at once and the caller
            // never sees a failure of the restart. Without a state service manager nothing is
            // restarted.
            Task.Delay(delayInMs).ContinueWith(_ => _stateServiceManager?.RestartService(serviceName));
        }
        #endregion 
        #region Appliance time zone settings
        /// <summary>
        /// Current appliance time zone settings
        /// </summary>
        public TimeZoneSettings CurrentTimeZoneSettings
        {
            get => _timeZoneConfiguration?.TimeZoneSettings;
        }

        /// <summary>
        ///- Get available time zone Ids
        /// </summary>
        /// <returns>Dictionary of TZ name: TZ id pairs</returns>
        public Dictionary<string, string> GetAvailableTimeZoneIds() =>
                        (_timeZoneConfiguration?.AvailableTimeZoneIds) ?? (new Dictionary<string, string>());

        /// <summary>
        /// Set new time zone settings to current appliance
        /// </summary>
        /// <param name="dtoTimeZone">time zone settings to apply</param>
        public bool ChangeTimeZoneSettings(DtoTimeZoneSettings dtoTimeZone)
        {
            // Returns false for null settings or a missing provider. Returns true once
            // UpdateTimeZone returns without throwing.
            if(dtoTimeZone == null)
                return false;

            if(_timeZoneConfiguration == null)
            {
                _logger.Error("Time Zone Settings provider isn't initialized.");
                return false;
            }

            _timeZoneConfiguration?.UpdateTimeZone(dtoTimeZone.TimeZoneId,
                                                   dtoTimeZone.DateTimeSynchronizationMode,
                                                   dtoTimeZone.NtpServers);
            return true;
        }
        #endregion
        #region Appliance or service hosting control operations
        /// <summary>
        /// - Shut down the entire appliance system
        /// </summary>
        public void ShutdownHost()
        {
            throw new NotImplementedException("Operation ShutdownHost is not implemented.");
        }

        /// <summary>
        /// - Restart the entire appliance system
        /// </summary>
        public void RebootHost()
        {
            throw new NotImplementedException("Operation RebootHost is not implemented.");
        }
        #endregion
        #region Appliance local users management
        /// <summary>
        /// Create user with specified credentials on the appliance
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password </param>
        /// <returns>True if user was added otherwise False</returns>
        public bool AddSystemUser(string username, string password)
        {
            // Counts as added only if the provider reports success and also returns a user.
            return _systemAccountManager.TryAddUser(username, password, out DtoUser newUser) && newUser != null;
        }

        /// <summary>
        /// Update user password on the appliance
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="oldPassword">old password</param>
        /// <param name="newPassword">new password</param>
        /// <param name="checkOldPassword">force to check old password</param>
        public void UpdateUserPassword(string username, string oldPassword, string newPassword, bool checkOldPassword)
        {
            _systemAccountManager.UpdateUserPassword(username, oldPassword, newPassword, checkOldPassword);
        }

       /// <summary>
        /// Validate one time password
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="oneTimePassword">one time password</param>
        public void ValidateOTP(string username, string oneTimePassword)
        {
            // The provider's error message is dropped, and the exception carries only the user
            // name.
            var user = _systemAccountManager.AuthenticateUserWithOTP(username, oneTimePassword, out string errorMessage);
            if(user == null)
                throw new InvalidCredentialException($"Failed to validate OTP for user '{username}'");
        }

        /// <summary>
        /// Validate user credentials
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        public bool ValidateUser(string username, string password, out string errorMessage)
        {
            return _systemAccountManager.AuthenticateUser(username, password, out errorMessage) != null;
        }
        #endregion

        #region Appliance network shares
        /// <summary>
        /// Share a folder on the appliance over network.
        /// </summary>
        /// <param name="shareName">The name of the share to create.</param>
        /// <param name="folderPath">The local path to be shared.</param>
        /// <param name="username">Network username to access the share (Optional).</param>
        /// <param name="password">Network password for specified username (Optional).</param>
        public void ShareFolder(string shareName, string folderPath, string username, string password)
        {
            _networkConfiguration.ShareFolder(shareName, folderPath, username, password);
        }
        #endregion

        #region Current service host settings
        public DtoServiceHostSettings GetServiceHostSettings()
        {
            string version = "";
            string build = "";
            Version vers = Assembly.GetEntryAssembly().GetName().Version;
            string[] split_version = vers.ToString().Split('.');
            if (split_version.Length >2) {
                version = split_version[0]+ "." + split_version[1];
                build = split_version[2];
            }
            else {
                version = vers.ToString();
                build = "0";
            }

            return new DtoServiceHostSettings() 
            { 
                LogLevel = GetLogLevel(),
                Version = version,
                Build = build
            };
        }

        public bool GetSshServiceState()
        {
            return _sshServiceManager.GetState();
        }

        public void SetSshServiceState(bool enable)
        {
            _sshServiceManager.SetState(enable);
        }

        private int GetLogLevel()
        {
            var logSettings = PlatformLogManager.GetLogSettings();
            // Returns the numeric ordinal of the level, not its name.
            return logSettings.LogLevel.Ordinal;
        }
        #endregion
    }
}
