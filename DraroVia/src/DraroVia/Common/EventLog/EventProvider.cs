/*
 * Hands out one event reader and one writer, fixed at construction. When either is not supplied, a
 * null implementation that reads nothing and discards writes takes its place, so the getters never
 * return null.
 */
namespace DraroVia.Common.EventLog
{
    public class EventProvider
    {
        private IEventReader _reader;
        private IEventWriter _writer;

        public EventProvider(
            IEventReader reader = null,
            IEventWriter writer = null
            )
        {
            _reader = reader ?? new NullEventReader();
            _writer = writer ?? new NullEventWriter();
        }

        public IEventReader GetReaderInstance()
        {
            return _reader;
        }

        public IEventWriter GetWriterInstance()
        {
            return _writer;
        }
    }
}
