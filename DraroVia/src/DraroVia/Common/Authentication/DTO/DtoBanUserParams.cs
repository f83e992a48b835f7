using DraroVia.DTO;
using System;
using System.Runtime.Serialization;

namespace DraroVia.Common.Authentication.DTO
{
    /// <summary>
    /// Locks a user out of signing in for a time
    /// </summary>
    [DataContract]
    public class DtoBanUserParams : DtoBase
    {
        /// <summary>
        /// The user to ban is given by name, while session claims carry a user id.
        /// </summary>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// Ban duration; zero means the default lockout time
        /// </summary>
        [DataMember]
        public TimeSpan BanTime { get; set; }
    }
}
