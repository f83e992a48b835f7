/*
 * Wraps an event DTO for callers. The date is converted once at construction from Unix seconds in
 * UTC to local time, and the DTO parameters are copied into NamedParameters. Severity, id, code
 * and message are read from the DTO each time they are accessed.
 */
using System;
using DraroVia.Common.DTO.Events;
using DraroVia.Common.Parameters;
using DraroVia.Utils;

namespace DraroVia.Common.EventLog
{
    public class EventInfo
    {
        private DtoEventInfo _event;
        private DateTime _dateTime;

        public NamedParameters Parameters { get; internal set; } = new NamedParameters();
        public DtoEventResolveInfo Resolve { get; set; } = null;

        public EventInfo(DtoEventInfo dtoEvent)
        {
            _event = dtoEvent;

            _dateTime = DateTimeHelper.ParseUnixTimeSeconds(dtoEvent.Event.DateUtc).ToLocalTime();
            Parameters = NamedParameters.CreateFrom(_event?.Event.Parameters);

        }

        /// <summary>
        /// This constructor leaves the DTO unset. Message then yields null and Date the default
        /// DateTime.
        /// </summary>
        public EventInfo() {}


        public ELogEventSeverity Severity { get => _event.Event.Severity; }
        public string RecordId { get => _event.Event.Uid; }
        public ulong Code { get => _event.Event.EventCode; }
        public DateTime Date { get => _dateTime; }
        /// <summary>
        /// Neither constructor sets this. It is assigned internally after construction.
        /// </summary>
        public EventSourceIdentity SourceIdentity {get;internal set;}
        public string Message { get => _event?.Event.Message.MessageTemplate; }

        public DtoEventInfo GetDto()
        {
            return _event;
        }
    }
}
