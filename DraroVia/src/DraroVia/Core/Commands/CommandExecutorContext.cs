/*
 * Holds, unchanged after construction, what a command needs while it runs: its cancellation token,
 * progress sink, caller metadata and task id. ServiceCommandExecutor builds one with no
 * cancellation and null for the other three.
 */
using System;
using System.Threading;
using DraroVia.Common.Command;
using DraroVia.Common.Tasks;

namespace DraroVia.Core.Commands
{
    /// <summary>
    /// Context a command is executed in: cancellation, progress reporting, caller metadata and task.
    /// </summary>
    internal class CommandExecutorContext : ICommandExecutionContext
    {
        public CommandExecutorContext(CancellationToken cancelToken, IProgress<ITaskProgress> taskProgress,
                                      ICommandMetadata metadata, string taskId)
        {
            CancelToken = cancelToken;
            TaskProgress = taskProgress;
            Metadata = metadata;
            TaskId = taskId;
        }

        public CancellationToken CancelToken { get; }
        public IProgress<ITaskProgress> TaskProgress { get; }
        public ICommandMetadata Metadata { get; }
        public string TaskId { get; }
    }
}
