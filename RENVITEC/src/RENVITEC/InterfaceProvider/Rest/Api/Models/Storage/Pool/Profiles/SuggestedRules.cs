using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles
{
    [DataContract]
    public class SuggestedRules
    {
        /// <summary>
        /// Defines Allowed Pool Layout Configurations
        /// </summary>
        [DataMember(Name = "allowedPoolTypes", IsRequired = true)]
        public IReadOnlyCollection<PoolType> AllowedPoolTypes { get; set; } = new List<PoolType>();

        /// <summary>
        /// Suggested number of disks constituting a group for non-adaptive RAIDs
        /// </summary>
        [DataMember(Name = "numberOfDisksInGroup")]
        public int NumberDisksInGroup { get; set; }

        /// <summary>
        /// Suggested number of groups in RAID.
        /// Used when pool is created with non-adaptive RAIDs.
        /// </summary>
        [DataMember(Name = "numberOfGroups")]
        public int NumberOfGroups { get; set; }

        /// <summary>
        /// Flag indicates whether modification of number of disks / number of groups is available
        /// </summary>
        [DataMember(Name = "modificationAvailability")]
        public bool ModificationAvailability { get; set; }
    }
}
