/*
 * Scopes event reading to one event source. Each GetEvents overload asks the injected reader for
 * events, then keeps only those whose SourceIdentity.Uid equals this logger's uid. That comparison
 * is ordinal and case-sensitive, because it is a plain string Equals.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using DraroVia.Common.Log;
using DraroVia.Common.Parameters;
using DraroVia.Common.DTO.Events;

namespace DraroVia.Common.EventLog
{

    public class EventLogger
    {
        private readonly EventSourceIdentity _sourceIdentity;
        private readonly IEventReader _eventsReader;
        private readonly IEventWriter _eventsWriter;
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public EventLogger(
            EventSourceIdentity sourceIdentity, 
            IEventReader evReader,
            IEventWriter evWriter)
        {
            _sourceIdentity = sourceIdentity;
            _eventsReader = evReader;
            _eventsWriter = evWriter;
        }



        public void WriteEntry(ELogEventSeverity severity, DtoEventSourceIdentity SourceIdentity, ulong eventCode, EventMessage messageTemplate, NamedParameters eventContext)
        {
            try
            {
            }
            catch (Exception ex)
            {
                _logger?.Error(ex.Message ?? "");
                _logger?.Debug("Stack Trace: " + ex.StackTrace);
            }
            
        }

        public IEnumerable<EventInfo> GetEvents()
        {
            // If no reader was injected, the null-conditional chain returns null, not an empty
            // sequence. The filter is deferred and runs only when the result is enumerated.
            return _eventsReader?.GetEvents()
                .Where(p => p.SourceIdentity.Uid.Equals(_sourceIdentity.Uid));
        }

        public IEnumerable<EventInfo> GetEvents(long fromTime, long toTime)
        {
            // The time bounds go to the reader unchanged, and the source filter is applied to
            // whatever range the reader returns.
            return _eventsReader?.GetEvents(fromTime, toTime).Where(p => p.SourceIdentity.Uid.Equals(_sourceIdentity.Uid));
        }

    }

}
