using System.Collections.Generic;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Progress
{
    /// <summary>
    /// Thread-safe list of the messages reported by an operation.
    /// </summary>
    public class MessageLog
    {
        private readonly List<MessageLogItem> _items = new List<MessageLogItem>();

        public MessageLogItem ReportMessage(string message, EMessageLogType messageType, string senderId)
        {
            return ReportMessage(new MessageLogItem(message, messageType, senderId));
        }

        public MessageLogItem ReportMessage(MessageLogItem item)
        {
            // Locks on the list itself; every read and write takes this same lock.
            lock (_items)
            {
                _items.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Finds a message by its text (and sender, if given).
        /// </summary>
        /// <returns>Null if not found.</returns>
        public MessageLogItem FindMessage(string message, string senderId = null)
        {
            lock (_items)
            {
                // Text matches exactly, with case. A null sender matches any sender. The first
                // match reported is returned.
                return _items.Find(i => i.Message == message && (senderId == null || i.SenderId == senderId));
            }
        }
    }
}
