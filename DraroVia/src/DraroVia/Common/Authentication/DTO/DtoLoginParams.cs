using DraroVia.DTO;
using System.Runtime.Serialization;

namespace DraroVia.Common.Authentication.DTO
{
    [DataContract]
    public class DtoLoginParams : DtoBase
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Token is valid for a long time
        /// </summary>
        [DataMember]
        public bool Autologin { get; set; }

        /// <summary>
        /// External token the user was already authenticated with
        /// </summary>
        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// Token is used only when this is true; otherwise the username and password path runs
        /// unless IsRenew is set.
        /// </summary>
        [DataMember]
        public bool IsTokenValidated { get; set; }

        [DataMember]
        public bool IsRenew { get; set; }

        /// <summary>
        /// Must be signed with the platform key and unexpired before it is renewed, when IsRenew is
        /// true.
        /// </summary>
        [DataMember]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Multi-factor login: the password step returns a flow token for the OTP step
        /// </summary>
        [DataMember]
        public bool UseMFA { get; set; }
    }
}
