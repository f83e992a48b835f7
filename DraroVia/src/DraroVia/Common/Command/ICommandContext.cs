/*
 * Context handed to a running command: its metadata, cancellation token and task id, plus a
 * callback for reporting a message with percent complete.
 */
using System.Threading;

namespace DraroVia.Common.Command
{
    public interface ICommandContext
    {
		ICommandMetadata Metadata { get; }
		CancellationToken CancellationToken { get; }
		string TaskId { get; }
		void Report(string message, uint percentComplete);
    }
}
