/*
 * Holds error message texts; the first is a format string whose {0} placeholder takes the command.
 */
namespace DraroVia.Utils
{
    internal static class Messages
    {
        internal static class Error
        {
            public const string FailedToAppendOutput = "Failed to append a line of output of a command [command: '{0}']";
            public const string FailedToParseCmdProgress = "Failed to parse command progress!";
        }
    }
}
