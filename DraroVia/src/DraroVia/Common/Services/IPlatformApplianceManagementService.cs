/*
 * Platform service for managing the host appliance. Current network and time zone settings come
 * out as immutable objects, while changes go in as DTOs. It also covers host shutdown and reboot,
 * service restart, system users, passwords and one-time passwords, folder sharing, service host
 * settings and the SSH service state. RestartService defaults to a null service name and a zero
 * delay.
 */
using DraroVia.Common.Appliance;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO.Appliance;
using System.Collections.Generic;

namespace DraroVia.Common.Services
{
    public interface IPlatformApplianceManagementService : IPlatformService
    {
		NetworkSettings CurrentNetworkSettings { get; }
		TimeZoneSettings CurrentTimeZoneSettings { get; }

		Dictionary<string, string> GetAvailableTimeZoneIds();
        void ChangeNetworkSettings(DtoNetworkSettings dtoNetworkSettings);
        bool ChangeTimeZoneSettings(DtoTimeZoneSettings dtoTimeZone);
        
        void ShutdownHost();
        void RebootHost();        
        void RestartService(string serviceName = null, int delay = 0);
        
        bool AddSystemUser(string username, string password);
        void UpdateUserPassword(string username, string oldPassword, string newPassword, bool checkOldPassword);
        void ValidateOTP(string username, string oneTimePassword);

        bool ValidateUser(string username, string password, out string errorMessage);        
        void ShareFolder(string shareName, string folderPath, string username, string password);

        DtoServiceHostSettings GetServiceHostSettings();

        bool GetSshServiceState();
        void SetSshServiceState(bool enable);
    }
}
