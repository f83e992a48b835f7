/*
 * Contract to read and set one enabled or disabled service state.
 */
using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Linux;

namespace DraroVia.Core.ApplianceSettings
{
    internal interface ISshServiceManager
    {
        bool GetState();
        void SetState(bool enable);
    }
}
