/*
 * Holds a lowercase label for the running operating system, set once by a static constructor that
 * accepts only Linux or Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace AccountProvider.System;

public class AccountProviderDescriptor
{
    public static readonly string OriginSystem;
    static AccountProviderDescriptor()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            OriginSystem = "linux";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            OriginSystem = "windows";
        }
        else
        {
            // Because this is thrown from a static constructor, callers see it as a
            // TypeInitializationException the first time they touch the class.
            throw new NotImplementedException("The current platform is not supported.");
        }
    }
}
