/*
 * Describes one slot and its physical disks for serialization, and also publishes the disks'
 * identifiers as a member computed from that disk collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles
{
    /// <summary>
    /// Encapsulates information about slot and collection of disks.
    /// Optionally adds expected media type.
    /// </summary>
    [DataContract]
    public class TargetDevicesInfo
    {
        [DataMember(Name = "mediaType")]
        public MediaType MediaType { get; set; }

        /// <summary>
        /// Defaults to an empty string, so a new instance has a non-null slot number.
        /// </summary>
        [DataMember(Name = "slotNumber", IsRequired = true)]
        public string SlotNumber { get; set; } = string.Empty;

        [DataMember(Name = "disks")]
        public IReadOnlyCollection<PhysicalDisk> Disks { get; set; } = new List<PhysicalDisk>();

        /// <summary>
        /// Rebuilt from Disks on each read, so it follows any reassignment of Disks and keeps the
        /// disks' order.
        /// </summary>
        [DataMember(Name = "disksIds")]
        public IReadOnlyCollection<string> DisksIds => Disks.Select(p => p.Id).ToList();
    }
}
