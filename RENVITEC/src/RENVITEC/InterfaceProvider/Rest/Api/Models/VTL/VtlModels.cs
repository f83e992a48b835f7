/*
 * Declares the VTL device and tape data-contract types. Only DeleteVTLDeviceParams declares
 * members: the node id, and a flag that asks for the device's data to be removed as well. The
 * device, creation and tape types declare none.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.VTL
{
    [DataContract]
    public class DeleteVTLDeviceParams
    {
        [DataMember(Name = "nodeId")]
        public string NodeId { get; set; }

        /// <summary>
        /// An unset bool stays false, so a request that leaves this out asks to keep the data.
        /// </summary>
        [DataMember(Name = "removeData")]
        public bool RemoveData { get; set; }
    }

    [DataContract] public class VTLDeviceModel { }
    [DataContract] public class CreateVTLDeviceParams { }
    [DataContract] public class AddVTLTapeParams { }
    [DataContract] public class DeleteVtlTapeInfo { }
    [DataContract] public class MoveVTLTapeInfo { }
    [DataContract] public class WriteProtectTapeInfo { }
}
