using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Linux;

namespace DraroVia.Core.ApplianceSettings
{
    internal partial class SshServiceManagerWin : ISshServiceManager
    {
    }
}
