/*
 * Builds the account provider that matches the running operating system. On Linux the provider
 * receives the injected host data provider, on Windows the provider is built without it, and any
 * other platform fails.
 */
using System;
using System.Runtime.InteropServices;
using AccountProvider.Linux;
using AccountProvider.Windows;

namespace AccountProvider.System;

public class SystemAccountProviderFactory
{
    private readonly bool _isLinuxPlatform;
    private readonly IHostDataProvider _hostDataProvider;

    public SystemAccountProviderFactory(IHostDataProvider hostDataProvider)
    {
        // The Linux check is cached once here, while the Windows check in Create runs again on
        // every call.
        _isLinuxPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        _hostDataProvider = hostDataProvider;
    }

    public IAccountProvider Create()
    {
        if (_isLinuxPlatform)
        {
            return new LinuxAccountProvider(_hostDataProvider);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new WindowsAccountProvider();
        }
        else
        {
            // Any platform other than Linux or Windows ends here, so Create never returns null.
            throw new NotImplementedException("The current platform is not supported.");
        }
    }
}
