using DraroVia.DTO;
using System.Runtime.Serialization;

namespace DraroVia.Common.Authentication.DTO
{
    /// <summary>
    /// Result of a successful authentication step: a session token or a flow token for the next (OTP) step
    /// </summary>
    [DataContract]
    public class DtoAuthResult : DtoBase
    {
        [DataMember]
        public string AccessToken { get; set; }

        /// <summary>
        /// Only this is set by the multi-factor password step; AccessToken then stays null.
        /// </summary>
        [DataMember]
        public string FlowToken { get; set; }
    }
}
