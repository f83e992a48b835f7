using System;
using System.Runtime.Serialization;
using DraroVia.Utils;

namespace MiveRel.MetricsStore.InterfaceProvider.Models.Account
{
    [DataContract]
    public class SessionInfo
    {
        public SessionInfo()
        {
            // ServerTime is set once here, in UTC, so it records when this instance was created
            // rather than when it is serialized.
            ServerTime = DateTimeHelper.ToUnixTimeSeconds(DateTime.UtcNow);
        }

        /// <summary>
        /// Username.
        /// </summary>
        [DataMember(Name = "username")]
        public string Username { get; set; }

        /// <summary>
        /// User identifier.
        /// </summary>
        [DataMember(Name = "uid")]
        public string Uid { get; set; }

        /// <summary>
        /// User Email.
        /// </summary>
        [DataMember(Name = "email")]
        public string Email { get; set; }

        /// <summary>
        /// Now date time. Cunix timestamp in seconds.
        /// </summary>
        [DataMember(Name = "serverTime")]
        public long ServerTime { get; set; }
    }
}
