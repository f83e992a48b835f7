/*
 * Lets a command object receive a task id through SetTaskId, which returns a bool.
 */
namespace DraroVia.Core.Commands.Executors
{
    internal interface IPluginCommandWithTaskId
    {
        bool SetTaskId(string taskId);
    }
}
