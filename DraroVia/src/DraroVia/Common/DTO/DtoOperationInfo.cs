/*
 * Records the state of a running or finished operation: exception text, status string, start and
 * finish times, duration, overall progress and current step, plus untyped progress data and
 * result.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    public class DtoOperationInfo : DraroVia.DTO.DtoBase
    {                
        [DataMember]
        public string Exception { get; set; }
                        
        [DataMember]
        public string Status { get; set; }
                
        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime FinishTime { get; set; }

        /// <summary>
        /// Stored independently and not derived here from StartTime and FinishTime.
        /// </summary>
        [DataMember]
        public TimeSpan Duration { get; set; }

        [DataMember]
        public int OverallProgress { get; set; }

        [DataMember]
        public string CurrentOperation { get; set; }

        /// <summary>
        /// NotMapped keeps the object-typed ProgressData and Result out of Entity Framework
        /// mapping, while DataMember still serializes them.
        /// </summary>
        [DataMember]
        [NotMapped]
        public object ProgressData { get; set; }

        [DataMember]
        [NotMapped]
        public object Result { get; set; }
    }
}
