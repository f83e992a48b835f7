/*
 * Builds a ComponentInfo from attributes on the assembly that defines the component's runtime
 * type. The uid comes from GuidAttribute, the name from AssemblyTitleAttribute and the description
 * from AssemblyDescriptionAttribute. ReadComponentInfo calls the three protected virtual readers.
 * Each reader logs an error and returns null when its attribute is missing or its value is empty,
 * and ReadComponentInfo then returns null instead of a result. Subclasses can override the readers
 * to take these values from somewhere else.
 */
using System;
using System.Reflection;
using NLog;
using System.Runtime.InteropServices;
using DraroVia.Common.Log;

namespace DraroVia.Common.ComponentModel
{
    public class ComponentInfoProvider
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public ComponentInfo ReadComponentInfo(IPlatformComponent component)
        {
            var assembly = component.GetType().Assembly;
            var uid = GetAssemblyUuid(assembly);
            var name = GetAssemblyName(assembly);
            var description = GetAssemblyDescription(assembly);

            // All three values are required. If any one is null or empty, the whole component gets
            // no info, even when the other two were read.
            if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(description))
            {
                // Only the first empty value is logged here, checked in the order uid, name,
                // description. The reader has already logged its own reason.
                if (string.IsNullOrEmpty(uid))
                    _logger.Error($"Assembly UUID is empty");
                else if (string.IsNullOrEmpty(name))
                     _logger.Error($"Assembly name is empty");
                else if (string.IsNullOrEmpty(description))
                    _logger.Error($"Assembly description is empty");
                return null;
            }
            // No presentation name is passed, so ComponentInfo falls back to the assembly title,
            // and IsMandatory stays false.
            return new ComponentInfo(uid, name, description: description);
        }

        protected virtual string GetAssemblyUuid(Assembly dllAssembly)
        {
            var theAttributes = dllAssembly.GetCustomAttributes(typeof(GuidAttribute), false);

            GuidAttribute attribute = null;
            // Only the first attribute found is used.
            if (theAttributes.Length > 0)
                attribute = theAttributes[0] as GuidAttribute;
            else
            {
                _logger.Error($@"No any attributes of assembly '{dllAssembly.FullName}' were found");
                return null;
            }
            // An attribute whose value is null or empty counts as missing, so callers get null,
            // never an empty string.
            if (string.IsNullOrEmpty(attribute?.Value))
            {
                _logger.Error($@"Attribute value is empty");
                return null;
            }
            return attribute.Value;
        }

        protected virtual string GetAssemblyName(Assembly dllAssembly)
        {
            var theAttributes = dllAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

            AssemblyTitleAttribute attribute = null;
            if (theAttributes.Length > 0)
                attribute = theAttributes[0] as AssemblyTitleAttribute;
            else
            {
                _logger.Error($@"No any attributes of assembly '{dllAssembly.FullName}' were found");
                return null;
            }
            if (string.IsNullOrEmpty(attribute?.Title))
            {
                _logger.Error($@"Attribute title is empty");
                return null;
            }
            return attribute.Title;
        }

        protected virtual string GetAssemblyDescription(Assembly dllAssembly)
        {
            var theAttributes = dllAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

            AssemblyDescriptionAttribute attribute = null;
            if (theAttributes.Length > 0)
                attribute = theAttributes[0] as AssemblyDescriptionAttribute;
            else
            {
                _logger.Error($@"No any attributes of assembly '{dllAssembly.FullName}' were found");
                return null;
            }
            if (string.IsNullOrEmpty(attribute?.Description))
            {
                _logger.Error($@"Attribute description is empty");
                return null;
            }
            return attribute.Description;
        }

    }
}
