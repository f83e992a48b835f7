/*
 * Event writer that discards every event. EventProvider uses it when no writer is supplied.
 */
namespace DraroVia.Common.EventLog
{
    public class NullEventWriter : IEventWriter
    {
        public void WriteEvent(EventInfo logEvent)
        {
        }
    }
}
