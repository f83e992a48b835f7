/*
 * Collects named values for one log event and appends them to its rendered message as a bracketed,
 * JSON-like list. LogMessageContext builds its NLog event at construction, gathers properties
 * through the Bind methods, and on Log wraps the event's message formatter before handing the
 * event to the logger. The wrapper reads the property list when it runs. It tries one compact line
 * first and switches to an indented layout if that line is too long. NullLogMessageContext is the
 * inert counterpart, and every one of its members returns itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;

using JetBrains.Annotations;

using NLog;

using Newtonsoft.Json;

using DraroVia.Common.Log.Internal;

namespace DraroVia.Common.Log
{
    [DebuggerStepThrough]
    internal sealed class LogMessageContext : ILogMessageContext
    {
        /// <summary>
        /// Asks the logger again on each read, so it follows level changes made after creation.
        /// </summary>
        public bool IsEnabled => _logger.IsEnabled(_logEvent.Level);

        public LogMessageContext([NotNull] ILogger logger, LogLevel logLevel, Exception exc, string message, [CanBeNull] params object[] args)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logEvent = LogEventInfo.Create(logLevel, logger.Name, exc, null, message, args);
            _props = new List<LogItem>(InitPropsListSize);
        }

        public ILogMessageContext Bind(string name, object value)
        {
            // A name that starts with the FormatAsJson prefix asks for JSON serialization. One
            // leading character is removed, and a name that is only that character becomes empty,
            // which FormatProps renders without a key. A null name skips this check and is also
            // rendered unnamed.
            if (name != null && name.StartsWith(LogConstants.FormatAsJson))
            {
                name = name.Length == 1 ? string.Empty : name.Remove(0, 1);
                _props.Add(new LogItem(name, value, serialize: true));
            }
            else
            {
                _props.Add(new LogItem(name, value, false));
            }

            return this;
        }

        public ILogMessageContext BindSensitive(string name, string value)
        {
            // Null or empty values are kept as they are; any other value is replaced by the
            // placeholder unless sensitive data display is turned on.
            if (!string.IsNullOrEmpty(value) && !GeneralLogSettings.ShowSensitiveData)
                value = LogConstants.SensitiveDataPlaceholder;

            _props.Add(new LogItem(name, value, false));
            return this;
        }

        public ILogMessageContext BindAsJson(object value)
        {
            _props.Add(new LogItem(null, value, serialize: true));
            return this;
        }

        public ILogMessageContext BindAsJson(string name, object value)
        {
            _props.Add(new LogItem(name, value, serialize: true));
            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ILogMessageContext Log()
        {
            // The formatter is wrapped before the event is handed over. A second Log call finds
            // the formatter already replaced and does not wrap it again, yet still shows binds
            // added in between.
            UpdateMessageFormatter(_logEvent);
            _logger.Log(_logEvent);

            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ILogMessageContext Log(string message)
        {
            _logEvent.Message = message;

            return Log();
        }

        private void UpdateMessageFormatter(LogEventInfo logEvent)
        {
            // Nothing is wrapped when there are no properties, or when the formatter differs from
            // the one a fresh null event carries; the second case covers an event that was already
            // wrapped.
            if (_props.Count == 0 || logEvent.MessageFormatter != DefaultMessageFormatter)
                return;

            var defaultFormatter = logEvent.MessageFormatter;

            logEvent.MessageFormatter = e =>
            {
                var defaultMsg = defaultFormatter(e);
                var builder = new StringBuilder(InitBuilderLen + defaultMsg.Length);

                builder.Append(defaultMsg);
                builder.Append(' ');

                FormatProps(builder, indented: false);

                // Example: message "Saved" with id = 7 first renders as Saved [{"id":"7"}], which
                // is 18 characters. Only if such a line exceeds MaxOneLineMessageLen is the list
                // cut off and rebuilt indented.
                if (builder.Length <= GeneralLogSettings.MaxOneLineMessageLen)
                    return builder.ToString();

                builder.Length = defaultMsg.Length + 1;
                FormatProps(builder, indented: true);

                return builder.ToString();
            };
        }

        private void FormatProps([NotNull] StringBuilder builder, bool indented)
        {
            if (_props.Count == 0)
                return;

            var formatting = indented ? Formatting.Indented : Formatting.None;
            var jsonConverter = IndentedJsonConverter.Default;

            builder.Append("[");

            foreach (var item in _props)
            {
                var hasName = !string.IsNullOrEmpty(item.name);
                if (hasName)
                {
                    if (indented)
                        builder.Append($"{{\"{item.name}\" : ");
                    else
                        builder.Append($"{{\"{item.name}\":");
                }

                // Items not marked for serialization, and items whose serialization reports
                // failure, fall back to the value's string form in quotes; a null value becomes
                // two quote marks.
                if (!item.serialize || !jsonConverter.SerializeObject(item.value, builder, formatting))
                    builder.Append($"\"{item.value}\"");

                if (hasName)
                    builder.Append('}');

                if (indented)
                    builder.AppendLine(",");
                else
                    builder.Append(',');
            }

            // Every item ends with a separator, so the last one is cut off: one comma, or a comma
            // plus a newline when indented.
            if (builder.Length > 0)
            {
                var cutLen = indented ? Environment.NewLine.Length + 1 : 1;
                builder.Remove(builder.Length - cutLen, cutLen);
            }

            builder.Append("]");
        }

        [DebuggerStepThrough]
        [DebuggerDisplay("{name}: {value}; serialize: {serialize}")]
        private readonly struct LogItem
        {
            public readonly string name;
            public readonly object value;
            public readonly bool serialize;

            public LogItem(string name, object value, bool serialize = false)
            {
                this.name = name;
                this.value = value;
                this.serialize = serialize;
            }
        }

        private readonly List<LogItem> _props;
        private readonly ILogger _logger;
        private readonly LogEventInfo _logEvent;

        private static readonly int InitBuilderLen = 256;
        private static readonly int InitPropsListSize = 4;
        /// <summary>
        /// The formatter NLog gives a fresh null event; UpdateMessageFormatter compares against it
        /// to tell an untouched event from one it has already wrapped.
        /// </summary>
        private static readonly LogMessageFormatter DefaultMessageFormatter = LogEventInfo.CreateNullEvent().MessageFormatter;
    }

    [DebuggerStepThrough]
    internal sealed class NullLogMessageContext : ILogMessageContext
    {
        private NullLogMessageContext() { }

        public bool IsEnabled => false;

        public ILogMessageContext Bind(string name, object value) => this;
        public ILogMessageContext BindSensitive(string name, string value) => this;
        public ILogMessageContext BindAsJson(object value) => this;
        public ILogMessageContext BindAsJson(string name, object value) => this;
        public ILogMessageContext Log() => this;
        public ILogMessageContext Log(string message) => this;

        public static NullLogMessageContext Default { get; } = new NullLogMessageContext();
    }
}
