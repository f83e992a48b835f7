namespace DraroVia.Common.Data.Model.Platform
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class TaskModel : ModelObject
    {
        public TaskModel()
        {
        }

        /// <summary>
        /// Sets only Id; every other property keeps its default, with StartTime at
        /// DateTime.MinValue and Duration at 0.
        /// </summary>
        public TaskModel(string taskUid)
        {
            this.Id = taskUid;
        }

        /// <summary>
        /// Gets or sets the task progress
        /// </summary>
        [DataMember(Name = "progress")]
        public TaskProgressModel Progress { get; set; }

        /// <summary>
        /// Gets or sets the task result
        /// </summary>
        [DataMember(Name = "result")]
        public TaskResultModel Result { get; set; }

        /// <summary>
        /// Serialized as "InProgress" or "Complete"; numbering starts at 1, and State is nullable,
        /// so null means no state is set.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StateEnum
        {
            [EnumMember(Value = "InProgress")]
            InProgressEnum = 1,

            [EnumMember(Value = "Complete")]
            CompleteEnum = 2,

        }

        /// <summary>
        /// Gets or sets the state of a task.
        /// </summary>
        [DataMember(Name = "state")]
        public StateEnum? State { get; set; }

        /// <summary>
        /// Gets or sets the start time of a task.
        /// </summary>
        [DataMember(Name = "startTime")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the finish time of a task.
        /// </summary>
        [DataMember(Name = "finishTime")]
        public DateTime? FinishTime { get; set; }

        /// <summary>
        /// Gets or sets the duration time of a task.
        /// </summary>
        [DataMember(Name = "duration")]
        public double Duration { get; set; }

    }
}
