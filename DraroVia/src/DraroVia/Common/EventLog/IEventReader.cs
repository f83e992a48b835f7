/*
 * Read access to logged events: every event, those between two long time values, those matching a
 * query, or one by id.
 */
using DraroVia.Common.Log;
using System.Collections.Generic;

namespace DraroVia.Common.EventLog
{
	public interface IEventReader
	{
		IEnumerable<EventInfo> GetEvents();
		IEnumerable<EventInfo> GetEvents(long fromTime, long toTime);
		IEnumerable<EventInfo> GetEvents(EventQuery eventsQuery);
		EventInfo GetEvent(string eventId);
	}
}
