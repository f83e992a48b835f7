/*
 * Declares physical-disk calls to a partner node: listing disks, synchronously or asynchronously,
 * plus rescan, wipe and delete requests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.Storage;

namespace RemoteNodeClient
{
    public interface IPartnerNodeDiskClient
    {
        IEnumerable<PhysicalDisk> GetPhysicalDisk(string nodeId);
        Task<IEnumerable<PhysicalDisk>> GetPhysicalDiskAsync(string nodeId);
        Task RescanPhysicalDisksAsync(string nodeId, RescanDisksParams rescanDisksModel);
        Task WipeDisksAsync(WipeDisksParams wipeDisksParams);
        Task DeleteDisksAsync(DeleteDiskParams deleteDisksParams);
    }
}
