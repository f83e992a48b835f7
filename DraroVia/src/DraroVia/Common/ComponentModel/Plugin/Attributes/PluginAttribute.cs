/*
 * Two marker attributes: one names a plugin class, and the other binds a method to a command name
 * that PlatformPlugin.GetHandlers uses as its dispatch key.
 */
using System;

namespace DraroVia.Common.ComponentModel.Plugin.Attributes;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class PluginAttribute : Attribute
{
    public PluginAttribute(string pluginName)
    {
        PluginName = pluginName;
    }

    public string PluginName { get; set; }
}

/// <summary>
/// At most one per method, so each handler method maps to exactly one command name.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class PluginCommandHandlerAttribute : Attribute
{
    public PluginCommandHandlerAttribute(string commandName)
    {
        CommandName = commandName;
    }

    public string CommandName { get; set; }
}
