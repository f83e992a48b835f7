/*
 * Holds a message id, a template text and the number of parameters the template expects.
 */
namespace DraroVia.Common.EventLog
{
    public class EventMessage
    {
        public string MessageId { get; set; }
        public string MessageTemplate { get; set; }
        public int MessageParamsCount { get; set; }
    }
}
