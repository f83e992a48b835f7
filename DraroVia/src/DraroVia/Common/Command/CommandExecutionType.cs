/*
 * Ways a command call can be run; default(CommandExecutionType) is Undefined.
 */
namespace DraroVia.Common.Command
{
    public enum CommandExecutionType
    {
        Undefined = 0,

        Sync = 1,

        Async = 2,

        CallbackWhenDone = 3
    }
}
