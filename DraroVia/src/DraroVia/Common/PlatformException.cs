using System;

namespace DraroVia.Common
{
    /// <summary>
    /// Base of the exceptions raised by the platform.
    /// </summary>
    public class PlatformException : Exception
    {
        /// <summary>
        /// Carries only a message; no inner exception is kept.
        /// </summary>
        public PlatformException(string message)
            : base(message)
        {
        }
    }
}
