/*
 * Second step of a multi-factor sign-in: the user's one-time password, sent together with the flow
 * token that the password step returned.
 */
using DraroVia.DTO;
using System.Runtime.Serialization;

namespace DraroVia.Common.Authentication.DTO
{
    [DataContract]
    public class DtoLoginOTPParams : DtoBase
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string OneTimePassword { get; set; }

        /// <summary>
        /// Flow token issued by the password step
        /// </summary>
        [DataMember]
        public string FlowToken { get; set; }

        [DataMember]
        public bool Autologin { get; set; }
    }
}
