namespace DraroVia.Common.Data.Model.Platform
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    /// <summary>
    /// Outcome of a task. Value is typed object, so its serialized shape depends on the runtime
    /// type assigned. StatusCode reads 0 when unset, while Status is nullable, so null marks it
    /// absent.
    /// </summary>
    [DataContract]
    public class TaskResultModel : ModelBase
    {
        /// <summary>
        /// Gets or sets the error message of a task
        /// </summary>
        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the Boolean indicator of if a task was cancelled.
        /// </summary>
        [Required]
        [DataMember(Name = "isCanceled")]
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets or sets the reference ID of a resource
        /// </summary>
        [DataMember(Name = "resourceId")]
        public string ResourceId { get; set; }

        /// <summary>
        /// Gets or sets the reference of a resource
        /// </summary>
        [DataMember(Name = "resourceReference")]
        public ModelObjectReference ResourceReference { get; set; }

        /// <summary>
        /// Gets or sets the result of a task.
        /// </summary>
        [DataMember(Name = "value")]
        public object Value { get; set; }

        /// <summary>
        /// REST status (e.g. success, failed due to some reason)
        /// </summary>
        [DataMember(Name = "status")]
        public TaskResultStatusEnum? Status { get;set; }

        /// <summary>
        /// Gets or sets the HTTP REST status code result of a task.
        /// </summary>
        [DataMember(Name = "statusCode")]
        public int StatusCode { get; set; }
    }
}
