/*
 * Bundles the cancellation token, progress sink, command metadata and an optional task id for one
 * command run. Report is the only method, and it turns a text and a percentage into a
 * CommandProgress pushed to the sink.
 */
using System;
using System.Threading;
using DraroVia.Common.Tasks;

namespace DraroVia.Common.Command;

/// <summary>
/// CommandContext
/// </summary>
public sealed class CommandContext
    : ICommandContext
{
    private readonly CancellationToken _cancelToken;
    private readonly IProgress<ITaskProgress> _taskProgress;
    private readonly ICommandMetadata _metadata;
    private readonly string _taskId;

    /// <summary>
    /// Command Metadata
    /// </summary>
    public ICommandMetadata Metadata
    {
        get
        {
            return _metadata;
        }
    }

    /// <summary>
    /// Cancellation token
    /// </summary>
    public CancellationToken CancellationToken
    {
        get
        {
            return _cancelToken;
        }
    }

    /// <summary>
    /// Null when the constructor was given no task id.
    /// </summary>
    public string TaskId => _taskId;

    public CommandContext(CancellationToken cancelToken,
                          IProgress<ITaskProgress> taskProgress,
                          ICommandMetadata metadata,
                          string taskId = null)
    {
        _cancelToken = cancelToken;
        _taskProgress = taskProgress;
        _metadata = metadata;
        _taskId = taskId;
    }

    public void Report(string message, uint percentComplete)
    {
        // The sink is used without a null check, so a context built with a null sink throws here.
        // CommandProgress clamps the percentage, so 150 is reported as 100.
        _taskProgress.Report(new CommandProgress(percentComplete, message));
    }
}
