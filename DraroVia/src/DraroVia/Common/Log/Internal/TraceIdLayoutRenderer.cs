/*
 * Registers an NLog layout renderer named "trace-id" that writes the event's trace id property,
 * prefixed by a delimiter, when that property is a non-empty string; otherwise it writes nothing.
 */
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using System.Text;

namespace DraroVia.Common.Log.Internal
{
    [LayoutRenderer(Name)]
    [ThreadAgnostic]
    [MutableUnsafe]
    internal sealed class TraceIdLayoutRenderer : LayoutRenderer
    {
        public const string Name = "trace-id";

        /// <inheritdoc/>
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            if (logEvent.HasProperties &&
                 logEvent.Properties.TryGetValue(LogConstants.TraceIdKey, out var traceObj) &&
                 traceObj is string traceStr &&
                 !string.IsNullOrEmpty(traceStr))
            {
                // With defaults, an id of abc renders ":abc"; with UseDelimiter false it renders
                // "abc".
                if (UseDelimiter)
                {
                    builder.Append(Delimiter);
                }

                builder.Append(traceStr);
            }
        }

        public bool UseDelimiter { get; set; } = true;

        public char Delimiter { get; set; } = ':';

    }

}
