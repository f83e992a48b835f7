/*
 * Logs any exception that escapes to the application domain at Fatal level, then flushes NLog so
 * the record is written before the process may end; the static handler matches the
 * AppDomain.UnhandledException delegate signature and is meant to be attached to that event.
 */
using NLog;
using DraroVia.Common.Log;
using System;

namespace MetricsStore.Utils.Helpers
{
    public class CrashHelper
    {
        private static readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.ExceptionObject is Exception ex)
                {
                    _logger.Fatal(ex, "Application has encountered an unhandled exception! [isTerminating: '{0}']", e.IsTerminating);
                }
                else
                {
                    // ExceptionObject can be an object that is not an Exception, so it is logged
                    // through structured destructuring instead of as an exception.
                    _logger.Fatal(
                        "Application has encountered an unhandled exception and was unable to cast ExceptionObject to Exception type! [isTerminating: '{@0}', exceptionObject: '{@1}']",
                        e.IsTerminating, e.ExceptionObject);
                }
            }
            catch (Exception fEx)
            {
                _logger.Fatal(fEx, "Application has encountered an unhandled exception and failed to log it! [isTerminating: '{0}']", e.IsTerminating);
            }
            finally
            {
                LogManager.Flush();
            }
        }
    }
}
