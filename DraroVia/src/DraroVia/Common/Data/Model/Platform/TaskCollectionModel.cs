/*
 * Task collection that serializes its own Members list of TaskModel, while GetItemType reports
 * TaskModel. MembersCount still counts the inherited MembersObjects list, not Members.
 */
namespace DraroVia.Common.Data.Model.Platform
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class TaskCollectionModel : ModelCollection
    {
        /// <summary>
        /// Gets or sets the array of tasks
        /// </summary>
        [DataMember(Name = "members")]
        public List<TaskModel> Members { get; set; }

        public override System.Type GetItemType()
        {
            return typeof(TaskModel);
        }
    }
}
