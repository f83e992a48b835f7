/*
 * Keeps an in-memory registry of command resource descriptions, refusing duplicates and looking
 * them up by plugin id and command name. Whether two descriptions are duplicates depends on the
 * equality of DtoCommandResourceDescription, since the HashSet decides it.
 */
using AccessControlProvider;
using NLog;
using NLog.Fluent;
using System.Collections.Generic;
using System;
using System.Linq;

using DraroVia.Common.Log;
using DraroVia.Utils;

namespace RoleBasedAccessControlProvider
{
    internal class CommandAccessRulesProvider
    {
        public void AddCommandResourceDescriptor(DtoCommandResourceDescription description)
        {
            // HashSet.Add returns false when an equal description is already stored, so the set
            // stays unchanged and the caller gets an ArgumentException after the warning.
            if (!_registeredCommandResourceDescriptions.Add(description))
            {
                _logger.Warn($"Resource description already exists. [Plugin: {description.ResourceOwnerId}, command: {description.CommandName}, " +
                    $"resource: {StringUtil.JoinFilter(", ", description.ResourceNames)}]");
                throw new ArgumentException(string.Format(LocalizationResources.Error.ERR_MSG_RESOURCE_ALREADY_EXISTS));
            }

            _logger.Info("Command resource description for plugin id '{0}' command name '{1}' was added", 
                description.ResourceOwnerId, 
                description.CommandName);
        }

        public DtoCommandResourceDescription GetCommandResourceDescription(string pluginId, string commandName)
        {
            // Find returns the default value when nothing matches; if several descriptions match,
            // which one comes back depends on set enumeration order.
            return _registeredCommandResourceDescriptions.
                ToList().
                Find(desc => desc.ResourceOwnerId == pluginId && desc.CommandName == commandName);
        }

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private HashSet<DtoCommandResourceDescription> _registeredCommandResourceDescriptions = new HashSet<DtoCommandResourceDescription>();
    }
}
