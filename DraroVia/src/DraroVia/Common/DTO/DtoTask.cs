/*
 * Extends operation info with a task's name and display name, parent task id, kind, cancellation
 * flag, message log, command metadata and untyped user data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{
    /// <summary>
    /// Undefined is not the first member, so a default TaskType value is InternalTask.
    /// </summary>
    public enum TaskType { InternalTask, PluginTask, CoreTask, Undefined, LongRun }

    public class DtoTask : DtoOperationInfo
    {
        [DataMember]
        public string Name { get; set; }
                        
        [DataMember]
        public string DisplayName { get; set; }
        
        [DataMember]
        public string ParentTaskId { get; set; }

        [DataMember]
        public TaskType Type { get; set; }

        /// <summary>
        /// This is a plain flag; setting it here does not stop any work by itself.
        /// </summary>
        [DataMember]
        public bool IsCancellRequested { get; set; }
                                                                                                              
        /// <summary>
        /// Not initialized, so Log is null until assigned.
        /// </summary>
        [DataMember]
        public List<DtoMessageLogItem> Log { get; set; }
        
        [DataMember]
        public virtual DtoCommandMetadata Metadata { get; set; }

        /// <summary>
        /// NotMapped keeps this object-typed member out of Entity Framework mapping, while
        /// DataMember still serializes it.
        /// </summary>
        [DataMember]
        [NotMapped]
        public object UserData { get; set; }
    }
}
