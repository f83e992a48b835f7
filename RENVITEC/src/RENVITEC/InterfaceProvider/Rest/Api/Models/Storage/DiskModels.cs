/*
 * Declares the physical-disk data-contract types used by IPartnerNodeDiskClient. Only PhysicalDisk
 * has a member, its identifier; the identity and rescan, wipe and delete parameter types declare
 * none.
 */
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage
{
    [DataContract]
    public class PhysicalDisk
    {
        /// <summary>
        /// Under a data-contract serializer this is read and written under the key "id", not "Id".
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract] public class PhysicalDiskIdentity { }
    [DataContract] public class RescanDisksParams { }
    [DataContract] public class WipeDisksParams { }
    [DataContract] public class DeleteDiskParams { }
}
