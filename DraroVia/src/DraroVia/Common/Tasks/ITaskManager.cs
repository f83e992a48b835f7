/*
 * Looks up a task by its string id or lists the known tasks.
 */
using System.Collections.Generic;

namespace DraroVia.Common.Tasks
{
    public interface ITaskManager
    {
        IAsyncTask GetTask(string taskId);
		IEnumerable<IAsyncTask> GetTasks();
    }
}
