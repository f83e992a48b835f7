using System;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Progress
{
    /// <summary>
    /// A message reported by an operation.
    /// </summary>
    public class MessageLogItem
    {
        public MessageLogItem(string message, EMessageLogType type = EMessageLogType.Info, string senderId = null)
        {
            Message = message;
            Type = type;
            SenderId = senderId;
            // UTC time fixed at creation. LastTimeOccurred starts equal to it and is later moved
            // when a repeated message is merged.
            Time = DateTime.UtcNow;
            LastTimeOccurred = Time;
        }

        public string Message { get; }

        public EMessageLogType Type { get; }

        public string SenderId { get; }

        /// <summary>
        /// Time (UTC) the message was first reported.
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// Time (UTC) the same message was reported last.
        /// </summary>
        public DateTime LastTimeOccurred { get; set; }
    }
}
