/*
 * Adapts an OperationProgress to IOperationProgress and forwards every call to it. The constructor
 * binds the command's cancellation token and subscribes to the progress's change and log events.
 * Each event is re-sent as a CommandProgress to the context's TaskProgress sink and then raised
 * again as this object's own event. With a null context there is no sink and no bound token, so
 * only the events fire.
 */
using System;
using System.Threading;
using DraroVia.Common.Progress;
using DraroVia.Common.Tasks;

namespace DraroVia.Common.Command;

public class CommandProgressMonitor : IOperationProgress
{
    private IProgress<ITaskProgress> _progressWatcher;
    private OperationProgress _progress;

    public CommandProgressMonitor(string commandId, ICommandExecutionContext commandCtx, IOperationMessagesProvider stdMessages = null)
    {
        _progressWatcher = commandCtx?.TaskProgress;

        _progress = new OperationProgress(commandId, stdMessages);
        if (commandCtx != null)
        {
            _progress.BindCancellationToken(commandCtx.CancelToken);
        }

        _progress.OnProgressChanged += OnOperationProgress;
        _progress.OnLogAdded += OnOperationLogAdded;
    }

    public void Report(uint progressValue, object progressData = null)
    {
        // The dynamic cast makes overload resolution on OperationProgress.Report happen at run
        // time, using the actual type of progressData.
        _progress.Report(progressValue, (dynamic)progressData);
    }

    public void Report(uint progressValue, string logMessage, object progressData = null)
    {
        _progress.Report(progressValue, logMessage, (dynamic)progressData);
    }

    public uint ProgressValue => _progress.ProgressValue;
    public string OperationId => _progress.OperationId;
    public CancellationToken CancellationToken => _progress.CancellationToken;

    public void Completed(string message = null) => _progress.Completed(message);
    public Exception Failed(Exception ex, string message = null) => _progress.Failed(ex, message);

    public IOperationsProgressReporter BuildNestedOperations(ProgressStageBuilder reporterStageBuilder)
    {
        return _progress.BuildNestedOperations(reporterStageBuilder);
    }

    public IOperationProgress StartOperation(string id, string description, int progressWeight)
    {
        return _progress.StartOperation(id, description, progressWeight);
    }

    public void CheckCancellationRequest()
    {
        _progress.CheckCancellationRequest();
    }


    /// <summary>
    /// The wrapped OperationProgress itself serves as the message log.
    /// </summary>
    public IMessageLog MessageLog => _progress;

    public event OperationProgressHandler OnProgressChanged;
    public event OperationLogHandler OnLogAdded;


    public void OnOperationProgress(string id, uint value)
    {
        // The sink is notified before subscribers, and a value-only CommandProgress carries no
        // text.
        _progressWatcher?.Report(new CommandProgress(value));
        OnProgressChanged?.Invoke(id, value);
    }

    public void OnOperationLogAdded(MessageLogItem item)
    {
        // Log entries reach the sink as CommandProgress objects built from the log item, so their
        // percentage stays 0.
        _progressWatcher?.Report(new CommandProgress(item));
        OnLogAdded?.Invoke(item);
    }
}
