/*
 * A tracked background task that exposes its identity, name, type, parent, timing, overall
 * progress, message log, status and CommandResponse result. Run starts it. WaitForComplete returns
 * a bool, with or without a millisecond limit. OnComplete registers an Action<Task> callback, and
 * Cancel can optionally wait for the task to finish. GetDto produces a DtoTask.
 */
using DraroVia.Common.Command;
using DraroVia.Common.DTO;
using DraroVia.Common.Progress;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraroVia.Common.Tasks
{
    public interface IAsyncTask
    {
        ITaskID Id { get; }
        string Name { get; }
        TaskType Type { get; }
        object Context { get; }
        string Description { get; }
        ITaskID ParentTask { get; }
        object ProgressState { get; }
        IEnumerable<DraroVia.Common.Progress.MessageLogItem> Log { get; }
        uint OverallProgress { get; }
        DateTime StartTime { get; }
        DateTime FinishTime { get; }
        TimeSpan Duration { get; }

        CommandResponse Result { get; }

        TaskStatus Status { get; }

        bool IsCancellRequested { get; }

        ICommandMetadata Metadata { get;  }
        object SubTasks { get; }

        bool WaitForComplete(int waitMs);
        bool WaitForComplete();
        void OnComplete(Action<Task> t);
        void Run();
        void Cancel(bool waitForFinish = false);

        DtoTask GetDto();
    }
}
