/*
 * Contract for reading the appliance's current network settings, applying new ones, and sharing a
 * folder with credentials.
 */
using DraroVia.Common.Appliance;

namespace DraroVia.Core.Appliance.Network
{
    internal interface INetworkConfiguration
    {
        NetworkSettings ApplianceSettings { get; }

        void Update(NetworkSettings networkSettings);

        void ShareFolder(string shareName, string folderPath, string username, string password);
    }
}
