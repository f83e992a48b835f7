/*
 * Carries range, count, sort, filter and search fields for IEventReader.GetEvents(EventQuery).
 * Nothing here checks them.
 */
namespace DraroVia.Common.EventLog
{
    public class EventQuery
    {
        public int rangeNumber;
        public int elemCount;
        public string sort;
        public string filterBy;
        public string filterByResolve;
        public string searchString;
    }
}
