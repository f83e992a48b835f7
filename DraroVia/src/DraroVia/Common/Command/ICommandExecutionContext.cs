/*
 * Context a plugin receives in ExecuteCommand: a cancellation token, an IProgress sink for
 * ITaskProgress updates, the caller metadata and the task id.
 */
using DraroVia.Common.Tasks;
using System;
using System.Threading;

namespace DraroVia.Common.Command
{
    public interface ICommandExecutionContext
    {
        CancellationToken CancelToken { get; }
        IProgress<ITaskProgress> TaskProgress { get; }
		ICommandMetadata Metadata { get; }
		string TaskId { get; }
	}
}
