using System;

namespace MiveRel.MetricsStore.InterfaceProvider.Exceptions
{
    /// <summary>
    /// Thrown when a root service of the Metrics Store (metrics store, metric service) cannot be created at start.
    /// </summary>
    public class RootServiceInitializationException : Exception
    {
        /// <summary>
        /// Keep the cause as innerException so the start failure's stack is preserved.
        /// </summary>
        public RootServiceInitializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
