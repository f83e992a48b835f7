/*
 * Adapts IProgress<T> to an operation. Each Report hands the target operation and the value to the
 * supplied function, which decides how to translate it. With no function, reports are dropped.
 */
using System;

namespace DraroVia.Common.Progress
{

    public class OperationProgressAdapter<Tpr> : IProgress<Tpr>
    {

        private IOperationProgress _adapt;
        private Action<IOperationProgress, Tpr> _adaptFn;

        public OperationProgressAdapter(IOperationProgress adapt, Action<IOperationProgress, Tpr> adaptFn)
        {
            _adapt = adapt;
            _adaptFn = adaptFn;
        }

        public void Report(Tpr value)
        {
            _adaptFn?.Invoke(_adapt, value);
        }
    }
}
