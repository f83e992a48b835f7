/*
 * Contract to restart a service; null leaves the choice to the implementation.
 */
using DraroVia.Common.Log;
using DraroVia.Utils;

namespace DraroVia.Core.ApplianceSettings
{
    internal interface IStateServiceManager
    {
        void RestartService(string serviceName = null);
    }
}
