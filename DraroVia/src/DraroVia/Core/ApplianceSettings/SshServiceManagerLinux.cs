/*
 * Reads and switches the SSH service state on Linux by delegating both calls to OsServices.
 */
using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Linux;

namespace DraroVia.Core.ApplianceSettings
{
    internal class SshServiceManagerLinux : ISshServiceManager
    {
        public bool GetState()
        {
            return OsServices.GetSshServiceState();
        }

        public void SetState(bool enable)
        {
            OsServices.SetSshServiceState(enable);
        }
    }
}
