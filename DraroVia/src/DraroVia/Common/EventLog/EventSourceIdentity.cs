/*
 * An immutable uid and name pair identifying an event source. EventLogger filters events by
 * comparing the Uid.
 */
namespace DraroVia.Common.EventLog
{
    public class EventSourceIdentity
    {
        public string Uid {get; private set;}
        public string Name {get; private set;}

        public EventSourceIdentity(string uid, string name)
        {
            Uid = uid;
            Name = name;
        }
    }
}
