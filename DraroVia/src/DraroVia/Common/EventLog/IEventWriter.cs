/*
 * Writes a single EventInfo to the event log.
 */
using DraroVia.Common.DTO;

namespace DraroVia.Common.EventLog
{
	public interface IEventWriter
	{
		void WriteEvent(EventInfo logEvent);
	}
}
