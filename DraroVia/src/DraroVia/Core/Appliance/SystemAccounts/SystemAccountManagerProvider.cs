using System.Runtime.InteropServices;
using DraroVia.Common.Authentication.AccountProviders;

namespace DraroVia.Core.Appliance.SystemAccounts
{
    /// <summary>
    /// Provides the system account provider of the current operating system.
    /// </summary>
    internal static class SystemAccountManagerProvider
    {
        /// <summary>
        /// Every platform other than Windows gets the Linux provider. Each call creates a new
        /// instance.
        /// </summary>
        public static ISystemAccountProvider GetDefaultProvider() =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new WindowsAccountProvider()
                : new LinuxAccountProvider();
    }
}
