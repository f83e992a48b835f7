namespace DraroVia.Common.Data.Model.Platform
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Plain wrapper serialized as a "members" list; it is not a ModelCollection.
    /// </summary>
    [DataContract]
    public class LogRecordCollectionModel : ModelBase
    {
        /// <summary>
        /// Gets or sets the list of Log Records
        /// </summary>
        [DataMember(Name = "members")]
        public List<LogRecordModel> Members { get; set; }
    }
}
