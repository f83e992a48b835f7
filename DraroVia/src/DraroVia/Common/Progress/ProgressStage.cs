/*
 * One progress stage. It holds an id, a description, a percentage weight where -1 means the
 * builder shares out what is left, and the operation that tracks it.
 */
using System;

namespace DraroVia.Common.Progress
{
    public class ProgressStage
    {
        public string Id;
        public string Description;
        public int PercentageValue = ProgressReporter.StagePositionDefault;
        public IOperationProgress Operation;
    }
}
