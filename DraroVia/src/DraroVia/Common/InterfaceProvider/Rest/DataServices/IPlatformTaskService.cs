using DraroVia.Common.Data.Model;
using DraroVia.Common.Data.Model.Platform;

namespace DraroVia.Common.InterfaceProvider.Rest.DataServices
{
    /// <summary>
    /// Provides access to platform tasks and their results
    /// </summary>
    public interface IPlatformTaskService : IDataService<TaskModel>, IDataService
    {
        /// <summary>
        /// Tasks are addressed by uid. GetTaskResult returns the outcome separately from the task
        /// state that GetTask gives.
        /// </summary>
        TaskModel GetTask(string taskUid);
        
        TaskResultModel GetTaskResult(string taskUid);

        void CancelTask(string taskUid);
    }
}
