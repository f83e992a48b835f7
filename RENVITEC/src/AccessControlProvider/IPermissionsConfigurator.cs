/*
 * Registers access rules from command resource descriptions, either one at a time or as a
 * sequence.
 */
using System.Collections.Generic;

namespace AccessControlProvider
{
    public interface IPermissionsConfigurator
    {
        void RegisterResourceAccessRules(DtoCommandResourceDescription commandDescription);

        void RegisterResourceAccessRules(IEnumerable<DtoCommandResourceDescription> commandsDescriptions);
    }
}
