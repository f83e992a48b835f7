using DraroVia.Core.Commands;
using DraroVia.Core.Commands.Executors;

namespace DraroVia.Core
{
    /// <summary>
    /// Standard platform exit code.
    /// </summary>
    public static class PlatformExitCodes
    {
        /// <summary>
        /// 0 - the platform/service started and stopped successfully.
        /// </summary>
        public const int Success = 0;
        /// <summary>
        /// 1 - unknown error.
        /// </summary>
        public const int UnknownError = 1;
        /// <summary>
        /// 2 - the platform process was already running (startup was avoided).
        /// </summary>
        public const int AlreadyRunning = 2;
        /// <summary>
        /// 3 - the platform could not be initialized.
        /// </summary>
        public const int InitializationFailed = 3;
    }
}
