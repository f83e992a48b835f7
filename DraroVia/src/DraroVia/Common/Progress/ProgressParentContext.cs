/*
 * A snapshot of a parent operation's progress and cancellation token. ProgressReporter stores it
 * and uses it as the base for child progress and tokens.
 */
using System.Threading;

namespace DraroVia.Common.Progress
{
    public class ProgressParentContext
    {
        public CancellationToken CancellationToken { get; set; }
        public uint Progress = 0;

    }
}
