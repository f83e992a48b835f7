using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace RENVITEC.InterfaceProvider.Rest.Api.Models.Task
{
    [DataContract]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TaskStatusType
    {
        /// <summary>
        /// InProgress is the zero value, so a task whose JSON lacks "status" deserializes as in
        /// progress.
        /// </summary>
        [EnumMember(Value = "inProgress")] InProgress,
        [EnumMember(Value = "success")] Success,
        [EnumMember(Value = "warning")] Warning,
        [EnumMember(Value = "error")] Error,
        [EnumMember(Value = "canceled")] Canceled
    }

    /// <summary>
    /// Asynchronous task of a node, as GET /api/v1/tasks/{id} returns it.
    /// </summary>
    [DataContract]
    public class TaskPlainModel
    {
        /// <summary>
        /// Task id. GetTaskAsync puts it into the path /api/v1/tasks/{id}.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Seconds since the task started.
        /// </summary>
        [DataMember(Name = "duration")]
        public double Duration { get; set; }

        /// <summary>
        /// Percent complete.
        /// </summary>
        [DataMember(Name = "progress")]
        public int Progress { get; set; }

        /// <summary>
        /// Arrives as one of the TaskStatusType strings. StatusCode below is separate from the HTTP
        /// status of the GET call.
        /// </summary>
        [DataMember(Name = "status")]
        public TaskStatusType Status { get; set; }

        /// <summary>
        /// HTTP status code of the task result.
        /// </summary>
        [DataMember(Name = "statusCode")]
        public int StatusCode { get; set; }
    }
}
