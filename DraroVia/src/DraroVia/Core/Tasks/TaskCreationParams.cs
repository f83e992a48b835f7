/*
 * Settable holder of a task's name, description, caller data, command metadata and type; it sets
 * no defaults and checks no values.
 */
using DraroVia.Common.Command;
using DraroVia.Common.DTO;

namespace DraroVia.Core.Tasks
{
    /// <summary>
    /// Parameters a task is created with.
    /// </summary>
    public class TaskCreationParams
    {
        public string TaskName { get; set; }
        public string TaskDescription { get; set; }
        public object UserData { get; set; }
        public ICommandMetadata Metadata { get; set; }
        public TaskType TaskType { get; set; }
    }
}
