/*
 * Defines the "linux" origin tag carried by users of the Linux account provider.
 */
namespace AccountProvider.Linux
{
    public class AccountProviderDescriptor
    {
        public const string OriginSystem = "linux";
    }
}
