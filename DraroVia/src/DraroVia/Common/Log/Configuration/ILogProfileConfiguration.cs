/*
 * Pairs a profile name with a log level that can be changed later.
 */
using NLog;

namespace DraroVia.Common.Log.Configuration
{

    public interface ILogProfileConfiguration
    {
        string Name { get; }
        LogLevel Level { get; set; }
    }
}
