/*
 * Declares asynchronous virtual tape library operations: listing devices per node, creating and
 * deleting devices, and managing their tapes.
 */
using System.Threading.Tasks;
using RENVITEC.InterfaceProvider.Rest.Api.Models.VTL;
using System.Collections.Generic;

namespace RemoteNodeClient
{
    public interface IPartnerVTLClient
    {
        Task<IEnumerable<VTLDeviceModel>> GetVTLDevicesAsync(string nodeId);

        Task CreateVTLDevice(CreateVTLDeviceParams createVTLDeviceParams);

        Task DeleteVTLDevice(string nodeId, string vtlId, bool removeData);

        /// <summary>
        /// Tape operations are keyed by vtlId alone, with no node id, and return Task even though
        /// their names lack the Async suffix.
        /// </summary>
        Task AddVtlTape(string vtlId, AddVTLTapeParams createVTLTapeParams);

        Task DeleteVtlTapes(string vtlId, DeleteVtlTapeInfo deleteVtlTapeInfo);

        Task WriteProtectOfTape(string vtlId, WriteProtectTapeInfo writeProtectTapeModel);

        Task MoveVtlTape(string vtlId, MoveVTLTapeInfo moveVTLTapeInfo);
    }
}
