/*
 * Resolves services by type, limited to classes implementing IPlatformService.
 */
using DraroVia.Common;

namespace DraroVia.Common.Configuration
{
    public interface IPlatformServiceProvider
    {
        T GetService<T>() where T : class, IPlatformService;
    }
}
