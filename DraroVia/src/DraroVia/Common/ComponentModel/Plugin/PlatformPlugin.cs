/*
 * Base for plugins that run commands through attribute-marked handler methods. Component info
 * comes from the constructor or, failing that, from the assembly's Guid, Title and Description
 * attributes. Initialize maps command names to handler methods on the handler provider (the plugin
 * itself by default) before calling OnInitialize. ExecuteCommand looks up the handler by name,
 * passes the parameter values plus the execution context as the final argument through reflection,
 * and wraps the return value or any exception into a CommandResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NLog;
using DraroVia.Common.Command;
using DraroVia.Common.ComponentModel.Plugin.Attributes;
using DraroVia.Common.Log;
using DraroVia.Common.Log.Configuration.Profile;
using DraroVia.DTO;
using DraroVia.Utils.Extensions;

namespace DraroVia.Common.ComponentModel.Plugin;

public abstract class PlatformPlugin : IPlatformPlugin
{
    /// <summary>
    /// Read by ExecuteCommand and the handler scan but not assigned in this class, so it must be
    /// non-null before those run.
    /// </summary>
    protected ILogger Logger;
    private readonly ComponentInfo _info;
    private readonly List<ILogProfile> _logProfiles;
    private bool _isInitialized;
    private PlatformComponentState _state;
    private bool _isDisposed;
    private IPlatform _platform;
    /// <summary>
    /// Filled during Initialize; Dispatch needs it, so commands can run only after Initialize.
    /// </summary>
    private Dictionary<string, MethodInfo> _commandHandlers;
    
    public abstract IEnumerable<string> GetSupportedCommandNames();
    protected abstract bool OnInitialize(IPlatform platform);

    protected PlatformPlugin(ComponentInfo pluginInfo)
    {
        // Both sources missing throws; partial assembly attributes count as missing.
        _info = pluginInfo ?? PluginInfoProvider.GetInstance().ReadPluginInfo(this)
            ?? throw new InvalidOperationException($"Plugin info [Type:'{GetType().FullName}'] not found: pass it or give the assembly a title, description and guid.");
        _logProfiles = new List<ILogProfile>
            { LogProfile.CreateDefault(GetType().Namespace) };
    }

    public bool Initialized => _isInitialized;
    public PlatformComponentState State => _state;
    public Exception InitializationException { get; protected set; }
    public ComponentUid Uid => _info.Uid;
    public ComponentInfo Info => _info;

    public void Initialize(IPlatform platform)
    {
        try
        {
            _state = PlatformComponentState.Initializing;
            // The platform is stored before OnInitialize, unlike in InterfaceProvider, so it is
            // available inside OnInitialize.
            _platform = platform;
            // Duplicate command names make ToDictionary throw here. OnInitialize then never runs
            // and the state ends as Error.
            _commandHandlers = GetHandlers(GetCommandHandlersProvider());
            _isInitialized = OnInitialize(platform);
        }
        finally
        {
            _state = _isInitialized ? PlatformComponentState.Operating : PlatformComponentState.Error;
        }
    }

    public CommandResponse ExecuteCommand(ICommand cmd, ICommandExecutionContext context)
    {
        // The task id is read only for log lines.
        string taskId = cmd.Parameters.TaskId;

        try
        {
            Logger.Debug("ExecuteCommand: '{0}' [taskId: '{1}']", cmd.Name, taskId);
            Logger.DebugThreadNumberInfo();

            var result = Dispatch(cmd.Name, cmd.Parameters, context);

            Logger.Debug("ExecuteCommand: '{0}' completed. [taskId: '{1}']", cmd.Name, taskId);

            return CommandResponse.CreateCompleteResponse(result);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "ExecuteCommand: '{0}' failed. [taskId: '{1}']", cmd.Name, taskId);

            // Errors from lookup, argument building and the handler itself all become a failed
            // response instead of propagating.
            return CommandResponse.CreateFailResponse(ex);
        }
    }

    public LogLevel LogLevel { get; set; }
    public IEnumerable<ILogProfile> LogProfiles => _logProfiles;


    /// <summary>
    /// Only marks the object disposed once; later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
            }

            _isDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Added profiles follow the default namespace profile in LogProfiles.
    /// </summary>
    protected void RegisterProfile(ILogProfile profile) => _logProfiles.Add(profile);
    protected void RegisterProfiles(IEnumerable<ILogProfile> profiles) => _logProfiles.AddRange(profiles);

    private object? Dispatch(string commandName, ICommandParameters cmdParams, ICommandExecutionContext context)
    {
        // Names are matched with the dictionary's default ordinal comparison, and an unknown name
        // throws.
        if (!_commandHandlers.TryGetValue(commandName, out var methodInfo) || methodInfo == null)
            throw new Exception($"Handler for command [Name:'{commandName}'] not found.");

        ParameterInfo[] methodParams = methodInfo.GetParameters();
        // The context is always appended, so a handler needs at least one parameter to receive it.
        // Other count mismatches surface from Invoke.
        if (methodParams.Length == 0)
            throw new Exception("Invalid number of arguments.");

        try
        {
            // Values are taken in the order the parameters enumerate, and the context goes last. A
            // set holding "_Data" and "1" yields three arguments: both values, then the context.
            var args = cmdParams.Select(param => param.Value).Append(context).ToArray();

            // The provider is fetched again, so an override must return an instance of the type
            // whose methods were collected at Initialize.
            return methodInfo.Invoke(GetCommandHandlersProvider(), args);
        }
        catch (Exception ex)
        {
            // Keeps the original failure as the inner exception and names the method and class.
            throw new Exception(
                $"Error while calling method [Name:'{methodInfo.Name}'] of class [Name:'{methodInfo.ReflectedType?.Name}']",
                ex);
        }
    }

    private Dictionary<string, MethodInfo> GetHandlers(object handlersProvider)
    {
        if (handlersProvider == null)
        {
            var error = "Empty commands handler provided!";

            Logger.Error(error);

            throw new ArgumentNullException(error);
        }

        var type = handlersProvider.GetType();

        // Only instance methods are scanned, both public and non-public, so static handlers are
        // never found.
        var methods = type.GetMethods(
            BindingFlags.Public
            | BindingFlags.NonPublic
            | BindingFlags.InvokeMethod
            | BindingFlags.Instance);

        // Each marked method becomes one entry keyed by its CommandName. A null name or two
        // methods with the same name makes ToDictionary throw.
        return methods
            .Where(m => m.GetCustomAttribute(typeof(PluginCommandHandlerAttribute)) != null)
            .ToDictionary(m => (m.GetCustomAttribute(typeof(PluginCommandHandlerAttribute)) as PluginCommandHandlerAttribute).CommandName);
    }

    /// <summary>
    /// Override to keep handlers on a separate object; Initialize scans it and Dispatch invokes on
    /// it.
    /// </summary>
    protected virtual object GetCommandHandlersProvider()
    {
        return this;
    }

    protected IPlatform Platform => _platform;
}

/// <summary>
/// Builds component info from a plugin assembly's attributes, logging each missing or empty one.
/// </summary>
class PluginInfoProvider
{
    private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

    private PluginInfoProvider()
    {
    }

    public static PluginInfoProvider GetInstance()
    {
        // Each call returns a new instance, with no shared state.
        return new PluginInfoProvider();
    }

    public ComponentInfo ReadPluginInfo(IPlatformPlugin plugin)
    {
        var assembly = plugin.GetType().Assembly;

        var uuid = GetAssemblyUuid(assembly);

        var name = GetAssemblyName(assembly);

        var description = GetAssemblyDescription(assembly);

        // All three values must be non-empty, or null is returned and the plugin constructor
        // throws.
        if (string.IsNullOrEmpty(uuid) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(description))
        {
            return null;
        }

        return new ComponentInfo(uuid, name, null, description, false);
    }

    protected virtual string GetAssemblyUuid(Assembly dllAssembly)
    {
        // Only attributes declared on the assembly are read, and the first one is used. No
        // attribute, or an empty value, logs an error and returns null, as in the two methods
        // below.
        var at = dllAssembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
        System.Runtime.InteropServices.GuidAttribute guidAttribute;

        if (at.Length == 0)
        {
            _logger.Error("No any attributes of assembly '" + dllAssembly.FullName + "' were found");
            return null;
        }

        guidAttribute = at[0] as System.Runtime.InteropServices.GuidAttribute;

        if (string.IsNullOrEmpty(guidAttribute?.Value))
        {
            _logger.Error("Attribute value is empty");
            return null;
        }

        return guidAttribute.Value;
    }

    protected virtual string GetAssemblyName(Assembly dllAssembly)
    {
        var at = dllAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
        AssemblyTitleAttribute assemblyTitleAttribute;

        if (at.Length == 0)
        {
            _logger.Error("No any attributes of assembly '" + dllAssembly.FullName + "' were found");
            return null;
        }

        assemblyTitleAttribute = at[0] as AssemblyTitleAttribute;

        if (string.IsNullOrEmpty(assemblyTitleAttribute?.Title))
        {
            _logger.Error("Attribute title is empty");
            return null;
        }

        return assemblyTitleAttribute.Title;
    }

    protected virtual string GetAssemblyDescription(Assembly dllAssembly)
    {
        var at = dllAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
        AssemblyDescriptionAttribute assemblyDescriptionAttribute;

        if (at.Length == 0)
        {
            _logger.Error("No any attributes of assembly '" + dllAssembly.FullName + "' were found");
            return null;
        }

        assemblyDescriptionAttribute = at[0] as AssemblyDescriptionAttribute;

        if (string.IsNullOrEmpty(assemblyDescriptionAttribute?.Description))
        {
            _logger.Error("Attribute description is empty");
            return null;
        }

        return assemblyDescriptionAttribute.Description;
    }
}
