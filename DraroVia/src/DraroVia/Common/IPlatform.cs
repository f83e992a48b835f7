/*
 * Platform handed to each component through Initialize. It offers a service provider, named NLog
 * loggers, the Pid string, the security provider, the task manager and the platform parameters.
 */
using NLog;
using DraroVia.Common.Configuration;
using DraroVia.Common.Security;
using DraroVia.Common.Tasks;

namespace DraroVia.Common
{
    public interface IPlatform
    {
        IPlatformServiceProvider Services { get; }
        ILogger CreateLogger(string name);
        string Pid { get; }
        ISecurityProvider GetSecurityProvider();
        ITaskManager GetTaskManager();
        IPlatformParameters Parameters { get; }
    }
}
