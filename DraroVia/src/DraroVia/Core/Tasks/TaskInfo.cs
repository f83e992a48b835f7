/*
 * Holds the mutable record of one task: its fixed identifier, status, timing, caller, parent,
 * type, result and any exception. A TaskInfo is built with its Id, then Fill copies the name,
 * description, user data, metadata and type from the creation parameters.
 */
using DraroVia.Common.Command;
using DraroVia.Common.DTO;
using DraroVia.Common.Tasks;
using System;
using System.Threading.Tasks;

namespace DraroVia.Core.Tasks
{
    public class TaskInfo
    {
        public readonly TaskID Id;
        public TaskStatus Status = TaskStatus.Created;
        public DateTime StartTime;
        public DateTime FinishTime;
        public string Description;
        public string Name;
        public object UserData;
        public Exception Exception = null;
        public ICommandMetadata CommandMetadata = null;
        public CallerId CallerId;
        public TaskID ParentTask;
        public TaskType Type;
        public CommandResponse Result;

        public TaskInfo(TaskID id)
        {
            Id = id;
        }

        public TaskInfo Fill(TaskCreationParams fromCreationParams)
        {
            if(fromCreationParams != null)
            {
                this.Name = fromCreationParams.TaskName;
                this.Description = fromCreationParams.TaskDescription;
                this.UserData = fromCreationParams.UserData;
                this.CommandMetadata = fromCreationParams.Metadata;
                this.Type = fromCreationParams.TaskType;
            }
            // Runs even when the parameters are null, so calling Fill on a reused record resets
            // its status to Created.
            this.Status = TaskStatus.Created;
            return this;
        }
    }
}
