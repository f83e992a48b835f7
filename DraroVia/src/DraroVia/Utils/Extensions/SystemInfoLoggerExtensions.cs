/*
 * Logs thread usage at debug level. Busy pool threads are computed as maximum minus available, for
 * example max 100 and available 96 gives 4 workers, shown alongside the process-wide thread count.
 */
using NLog;
using System.Diagnostics;
using System.Threading;

namespace DraroVia.Utils.Extensions
{
    public static class SystemInfoLoggerExtensions
    {
        public static void DebugThreadNumberInfo(this ILogger logger)
        {
            ThreadPool.GetMaxThreads(out var maxWorkerThreads, out int maxCompletionPortThreads);
            ThreadPool.GetAvailableThreads(out var availableWorkerThreads, out int availableCompletionPortThreads);

            logger.Debug($"Worker threads: {maxWorkerThreads - availableWorkerThreads}, I/O threads: {maxCompletionPortThreads - availableCompletionPortThreads}, " +
                $"total threads : {Process.GetCurrentProcess().Threads.Count}");
        }
    }
}
