/*
 * Delivers each progress report by calling the handler directly on the reporting thread, rather
 * than posting it through the synchronization context that Progress<T> captures.
 */
using System;

namespace DraroVia.Core.Tasks
{
    public class ProgressSync<T> : Progress<T>
    {
        private Action<T> _handler;
        public ProgressSync(Action<T> handler) : base(handler)
        {
            _handler = handler;
        }

        protected override void OnReport(T value)
        {
            _handler?.Invoke(value);
        }
    }
}
