/*
 * Records one log entry for data-contract serialization: a UTC timestamp, the sender's id, an
 * info, error or warning type, and the message text.
 */
using System;
using System.Runtime.Serialization;

namespace DraroVia.Common.DTO
{    
        [DataContract]
        public class DtoMessageLogItem
        {
            [DataMember]
            public DateTime TimeUtc { get; set; }

            [DataMember]
            public string SenderId { get; set; }

            [DataMember]
            public EMessageLogType Type { get; set; }

            [DataMember]
            public string Message { get; set; }
        }
}
