/*
 * Reports whether the process runs on Linux; OSInfo.IsLinux forwards to RuntimeInfo.IsLinux.
 */
using System.Runtime.InteropServices;

namespace DraroVia.Utils
{
    public static class RuntimeInfo
    {
        public static bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }

    public static class OSInfo
    {
        public static bool IsLinux => RuntimeInfo.IsLinux;
    }
}
