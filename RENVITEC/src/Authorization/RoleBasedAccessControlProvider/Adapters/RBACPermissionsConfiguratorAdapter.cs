/*
 * Translates command resource descriptions from the application's DTO type into the
 * AccessControlProvider DTO type and hands them to the wrapped configurator, so callers register
 * access rules without touching the provider's types. Both registration overloads convert first
 * and then forward; the collection overload reuses the single-item mapping for each element.
 */
using AccessControlProvider;
using LanroLia.Core.Common.Authorization;
using LanroLia.Core.Common.Authorization.DTO;
using IPermissionsConfigurator = LanroLia.Core.Common.Authorization.IPermissionsConfigurator;
using DtoCommandResourceDescription = LanroLia.Core.Common.Authorization.DTO.DtoCommandResourceDescription;

namespace Authorization.RoleBasedAccessControlProvider.Adapters;

internal class RBACPermissionsConfiguratorAdapter : IPermissionsConfigurator
{
    private readonly AccessControlProvider.IPermissionsConfigurator _permissionsConfigurator;
    public RBACPermissionsConfiguratorAdapter(AccessControlProvider.IPermissionsConfigurator permissionsConfigurator)
    {
        _permissionsConfigurator = permissionsConfigurator;
    }

    public void RegisterResourceAccessRules(DtoCommandResourceDescription commandDescription)
    {
        var rbacDtoCommand = Convert(commandDescription);
        _permissionsConfigurator.RegisterResourceAccessRules(rbacDtoCommand);
    }

    public void RegisterResourceAccessRules(IEnumerable<DtoCommandResourceDescription> commandsDescriptions)
    {
        var rbacDtoCommand = Convert(commandsDescriptions);
        _permissionsConfigurator.RegisterResourceAccessRules(rbacDtoCommand);
    }

    private IEnumerable<AccessControlProvider.DtoCommandResourceDescription> Convert(
        IEnumerable<DtoCommandResourceDescription> commandsDescriptions)
    {
        // Select is lazy, so items are mapped only when the wrapped configurator enumerates the
        // sequence, and mapped again on each enumeration; a null collection throws
        // ArgumentNullException here.
        return commandsDescriptions.Select(p => Convert(p));
    }

    private AccessControlProvider.DtoCommandResourceDescription Convert(DtoCommandResourceDescription commandDescription)
    {
        // Copies owner id, command name, resource names and modify mode onto a new provider DTO;
        // any other member of that type keeps its default.
        return new AccessControlProvider.DtoCommandResourceDescription
        {
            ResourceOwnerId = commandDescription.ResourceOwnerId,
            CommandName = commandDescription.CommandName,
            ResourceNames = commandDescription.ResourceNames,
            RequestModifyMode = commandDescription.RequestModifyMode
        };
    }
}
