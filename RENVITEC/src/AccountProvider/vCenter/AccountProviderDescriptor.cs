/*
 * Names the origin system stamped on vCenter users and required by name lookups.
 */
using AccountProvider.vCenter.Common;

namespace AccountProvider.vCenter
{
    public class AccountProviderDescriptor
    {
        public const string OriginSystem = "vCenter";
    }
}
