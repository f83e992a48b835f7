namespace DraroVia.Common.Data.Model.Platform
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    /// <summary>
    /// Progress snapshot of a task; PercentComplete is Required but, as an int, it reads 0 when
    /// never set.
    /// </summary>
    [DataContract]
    public class TaskProgressModel : ModelBase
    {
        /// <summary>
        /// Gets or sets the log records of a task
        /// </summary>
        [DataMember(Name = "logRecords")]
        public LogRecordCollectionModel LogRecords { get; set; }

        /// <summary>
        /// Gets or sets the percentage completion of a task.
        /// </summary>
        [Required]
        [DataMember(Name = "percentComplete")]
        public int PercentComplete { get; set; }

        /// <summary>
        /// Gets or sets the current operation type of a task.
        /// </summary>
        [DataMember(Name = "currentOperation")]
        public string CurrentOperation { get; set; }
    }
}
