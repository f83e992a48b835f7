/*
 * Observable view of a task: its progress reporter, state object, overall progress and message
 * log, with an event raised when the state changes.
 */
using DraroVia.Common.Progress;
using System;

namespace DraroVia.Common.Tasks
{
    public interface ITaskMonitor
    {
        object ProgressReporter { get; }

        object State { get; }

        uint OverallProgress { get; }

        MessageLog Log { get; }

        event EventHandler<object> OnStateChanged;
    }
}
