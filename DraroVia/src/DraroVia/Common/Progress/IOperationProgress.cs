/*
 * Progress handle for one operation. It reports uint progress values with optional log text and
 * data, records messages, ends with Failed or Completed, and exposes cancellation. Nested
 * operations come from StartOperation with a weight, or from a reporter built from a
 * ProgressStageBuilder. The events pass an id with a value, or a log item.
 */
using System;
using System.Threading;

namespace DraroVia.Common.Progress
{
    public delegate void OperationProgressHandler(string id, uint value);
    public delegate void OperationLogHandler(MessageLogItem item);

    public interface IOperationProgress
    {
        void Report(uint progressValue, object progressData = null);
        void Report(uint progressValue, string logMessage, object progressData = null);

        IMessageLog MessageLog { get; }

        Exception Failed(Exception ex, string message = null);
        void Completed(string message = null);
        uint ProgressValue { get; }
        string OperationId { get; }
        CancellationToken CancellationToken { get; }

        IOperationsProgressReporter BuildNestedOperations(ProgressStageBuilder reporterStageBuilder);
        IOperationProgress StartOperation(string id, string description, int progressWeight);
        void CheckCancellationRequest();

        event OperationProgressHandler OnProgressChanged;
        event OperationLogHandler OnLogAdded;
    }
}
