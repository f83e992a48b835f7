/*
 * Platform service that hands out an EventLogger for an event source and reads logged events: one
 * by id, all, or those matching a query.
 */
using DraroVia.Common.Configuration;
using DraroVia.Common.EventLog;
using System.Collections.Generic;

namespace DraroVia.Common.Services
{
	public interface ILogEventsService: IPlatformService
    {
        EventLogger GetLogger(EventSourceIdentity sourceInfo);
        EventInfo GetEvent(string eventId);
        IEnumerable<EventInfo> GetEvents();
        IEnumerable<EventInfo> GetEvents(EventQuery eventsQuery);
    }
}
