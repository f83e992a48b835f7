/*
 * Holds command arguments as a string-keyed dictionary, together with call type, task type,
 * metadata and a once-only task id. Plain values get positional keys, while Data and the enum
 * indexer use the reserved keys below. Enumerating the instance yields its key/value pairs, which
 * the command dispatcher turns into handler arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Common.DTO;
using DraroVia.DTO;

namespace DraroVia.Common.Command;

public sealed class CommandParameters : IEnumerable<KeyValuePair<string, object>>, ICommandParameters
{
    /// <summary>
    /// Reserved keys for the DTO payload and its content type and char set, reached through Data
    /// and the ECommandParameters indexer.
    /// </summary>
    private const string ParamData = "_Data";
    private const string ParamDataContentType = "_DataContentType";
    private const string ParamDataContentCharSet = "_DataCharSet";

    private Dictionary<string, object> _items = new Dictionary<string, object>();
    private ISecurityDescriptor _securityDescriptor = null;
    private ICommandMetadata _metadata = null;

    public CommandExecutionType CallType { get; set; } = CommandExecutionType.Sync;
    public string TaskId { get; private set; } = "";
    public TaskType TaskType { get; private set; } = TaskType.Undefined;

    private CommandParameters()
    {
    }

    public CommandParameters(DtoBase dtoData)
    {
        Data = dtoData;
    }

    public static CommandParameters CreateDefault()
    {
        return new CommandParameters()
        {
            CallType = CommandExecutionType.Sync,
            TaskType = TaskType.Undefined 
        };
    }

    public static CommandParameters Create(ICommandMetadata metadata, params object[] values)
    {
        return Create(CommandExecutionType.Sync, TaskType.Undefined, metadata, values);
    }

    public static CommandParameters Create(CommandExecutionType callType, ICommandMetadata metadata, params object[] values)
    {
        // Async calls get TaskType.LongRun, and every other call type gets Undefined.
        return Create(callType, 
                        (callType == CommandExecutionType.Async) ? TaskType.LongRun : TaskType.Undefined, 
                        metadata, values);
    }


    public static CommandParameters Create(CommandExecutionType callType, TaskType taskType, ICommandMetadata metadata, params object[] values)
    {
        var commandParameters = new CommandParameters();

        // Each value gets a positional key through Add(object), so three values become "0", "1"
        // and "2".
        foreach (var value in values)
        {
            commandParameters.Add(value);
        }

        commandParameters.CallType = callType;
        commandParameters.TaskType = taskType;
        // A newly built object already has a null descriptor.
        commandParameters._securityDescriptor = null;
        commandParameters._metadata = metadata;

        return commandParameters;
    }



    public int Count => _items?.Count ?? 0;

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }


    public ISecurityDescriptor? SecurityDescriptor => _securityDescriptor;
    public ICommandMetadata? Metadata => _metadata;


    /// <summary>
    /// A missing key yields null instead of throwing.
    /// </summary>
    public object this[string key]
    {
        get
        {
            if (_items.TryGetValue(key, out var value))
            {
                return value;
            }

            return null;
        }
    }

    public DtoBase Data
    {
        // Scans the pairs for "_Data"; a missing key or a non-DtoBase value gives null.
        get => this.FirstOrDefault(item => item.Key.Equals(ParamData)).Value as DtoBase;
        set => _items[ParamData] = value;
    }

    public object this[ECommandParameters key]
    {
        get => this[GetPropertyNameForEnum(key)];
        // An enum value with no mapping reads and writes the empty-string key.
        set => _items[GetPropertyNameForEnum(key)] = value;
    }

    public ICommandParameters Add(string key, object value)
    {
        // Dictionary.Add throws ArgumentException if the key is already present.
        _items.Add(key, value);

        return this;
    }

    public ICommandParameters Add(object value)
    {
        // The search starts at the current count and steps up to the first free numeric key. With
        // only "_Data" present, the count is 1, so the first positional value gets key "1". With
        // "0" and "1" present, the next key is "2".
        var index = _items.Count;
        while (_items.ContainsKey(index.ToString()))
            index++;
        _items.Add(index.ToString(), value);
        return this;
    }

    public void Remove(string key)
    {
        _items.Remove(key);
    }

    /// <summary>
    /// The task id can be set only once: empty input throws ArgumentException, and a second call
    /// throws InvalidOperationException.
    /// </summary>
    public void SetTaskId(string taskId)
    {
        if (string.IsNullOrEmpty(taskId))
        {
            throw new ArgumentException($"'{nameof(taskId)}' cannot be null or empty.", nameof(taskId));
        }
        if (!string.IsNullOrEmpty(TaskId))
        {
            throw new InvalidOperationException("TaskId already set.");
        }

        TaskId = taskId;
    }

    private static string GetPropertyNameForEnum(ECommandParameters param)
    {
        switch (param)
        {
            case ECommandParameters.Data:
                return ParamData;
            case ECommandParameters.DataCharSet:
                return ParamDataContentCharSet;
            case ECommandParameters.DataContentType:
                return ParamDataContentType;
        }

        // Unmapped values fall back to the empty-string key.
        return string.Empty;
    }
}
