/*
 * Event reader with no events. Every GetEvents overload returns an empty sequence and GetEvent
 * returns null. EventProvider uses it as its default, so callers can enumerate without checking
 * for null.
 */
using System.Linq;
using System.Collections.Generic;

namespace DraroVia.Common.EventLog
{
    public class NullEventReader : IEventReader
    {
        public IEnumerable<EventInfo> GetEvents()
        {
            return Enumerable.Empty<EventInfo>();
        }

        public EventInfo GetEvent(string eventId)
        {
            return null;
        }

        public IEnumerable<EventInfo> GetEvents(long fromTime, long toTime)
        {
            return Enumerable.Empty<EventInfo>();
        }

        public IEnumerable<EventInfo> GetEvents(EventQuery eventsQuery)
        {
            return Enumerable.Empty<EventInfo>();
        }
    }
}
