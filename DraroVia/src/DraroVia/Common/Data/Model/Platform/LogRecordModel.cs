namespace DraroVia.Common.Data.Model.Platform
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    [DataContract]
    public class LogRecordModel : ModelBase
    {
        /// <summary>
        /// Gets or sets the end time of a log record
        /// </summary>
        [DataMember(Name = "endTimeUtc")]
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the log record message.
        /// </summary>
        [Required]
        [DataMember(Name = "message")]
        public string Message { get; set; }

        /// <summary>
        /// Json.NET writes the EnumMember strings, such as "Warning", not the numbers 1 to 3.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ResultEnum
        {
            /// <summary>
            /// Numbering starts at 1, so an unassigned Result of 0 matches no member.
            /// </summary>
            [EnumMember(Value = "Success")]
            SuccessEnum = 1,

            [EnumMember(Value = "Warning")]
            WarningEnum = 2,

            [EnumMember( Value = "Error" )]
            ErrorEnum = 3

        }

        /// <summary>
        /// Gets or sets the result of a log record
        /// </summary>
        [Required]
        [DataMember(Name = "result")]
        public ResultEnum Result { get; set; }

        /// <summary>
        /// Gets or sets the start time of a log record
        /// </summary>
        [Required]
        [DataMember(Name = "startTimeUtc")]
        public DateTime StartTimeUtc { get; set; }
    }
}
