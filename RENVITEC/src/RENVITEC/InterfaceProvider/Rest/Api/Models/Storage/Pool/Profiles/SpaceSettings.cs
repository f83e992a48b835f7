using DraroVia.Utils;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Storage.Pool.Profiles
{
    /// <summary>
    /// Nothing here enforces SpaceReservationPercentMin &lt;= SpaceReservationPercent &lt;=
    /// SpaceReservationPercentMax. For example, 10 percent of a 1000 GB pool leaves 100 GB
    /// unavailable to user volumes.
    /// </summary>
    [DataContract]
    public class SpaceSettings
    {
        /// <summary>
        /// Gets or sets space efficiency algorithm
        /// </summary>
        [DataMember(Name = "spaceEfficiency")] 
        public string SpaceEfficiency { get; set; }
        
        /// <summary>
        /// Usable capacity coefficient
        /// </summary>
        [DataMember(Name = "usableCapacityCoefficient")]
        public double UsableCapacityCoefficient { get; set; }

        /// <summary>
        /// The flag indicates that it will be possible to disable space reservation
        /// </summary>
        [DataMember(Name = "spaceReservationOptAvailable")]
        public bool SpaceReservationOptAvailable { get; set; }

        /// <summary>
        /// The percentage of pool space that will be unavailable for use by user volumes.
        /// </summary>
        [DataMember(Name = "spaceReservationPercent")]
        public int SpaceReservationPercent { get; set; }

        /// <summary>
        /// Minimal percentage of pool space that will be unavailable for use by user volumes.
        /// </summary>
        [DataMember(Name = "spaceReservationPercentMin")]
        public int SpaceReservationPercentMin { get; set; }

        /// <summary>
        /// Maximum percentage of pool space that will be unavailable for use by user volumes.
        /// </summary>
        [DataMember(Name = "spaceReservationPercentMax")]
        public int SpaceReservationPercentMax { get; set; }
    }
}
