using DraroVia.Common.Data.Model;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles
{
    /// <summary>
    /// AllowedPoolTypes can only be assigned inside the class. The other members have no
    /// initializer and stay null when not set.
    /// </summary>
    [DataContract]
    public class SuggestedPoolLayout : ModelObject
    {
        /// <summary>
        /// Allowed protection levels
        /// </summary>
        [DataMember(Name = "allowedPoolTypes")]
        public IEnumerable<PoolType> AllowedPoolTypes { get; private set; }

        /// <summary>
        /// Sugested Rules
        /// 
        /// number of disks in group + group size should not exceed
        /// total number of devices in pool - device to spare ratio
        /// </summary>
        [DataMember(Name = "suggestedRules")]
        public IReadOnlyCollection<SuggestedRules> SuggestedRules { get; set; }

        /// <summary>
        /// List of available disk for this pool
        /// </summary>
        [DataMember(Name = "disks")]
        public IEnumerable<string> AvailableDisks { get; set; }
    }
}
