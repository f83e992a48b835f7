/*
 * Steps through a series of operations by id or in order. CurrentOperation exposes the one
 * running, and ECurrentStageAction decides how the previous stage ends.
 */
using System;

namespace DraroVia.Common.Progress
{
    public interface IOperationsProgressReporter
    {
        IOperationProgress StartOperation(string id, string logMessage = null);
        IOperationProgress StartNextOperation(string logMessage = null, ECurrentStageAction stageOperation = ECurrentStageAction.CompleteIfNotFailed);
        IOperationProgress CurrentOperation { get; }
    }
}
