/*
 * Carries the credentials for one authentication type: a login and password, plus the Chap and
 * MChap credential pairs. Clone returns an independent copy.
 */
using DraroVia.DTO;
using System;
using System.Runtime.Serialization;

namespace DraroVia.Common.Authentication.DTO
{
    [DataContract]
    public class DtoAuthenticationData : DtoBase, ICloneable
    {
        [DataMember]
        public EAuthenticationType AuthenticationType { get; set; }

        [DataMember]
        public string Login { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string ChapLogin { get; set; }

        [DataMember]
        public string ChapPassword { get; set; }

        [DataMember]
        public string MChapName { get; set; }

        [DataMember]
        public string MChapSecret { get; set; }

        public DtoAuthenticationData()
        {
        }

        /// <summary>
        /// Copies each of the seven properties. Strings are immutable, so a later change to either
        /// object does not show in the other. A property added to the class must be copied here
        /// too, or Clone leaves it at its default.
        /// </summary>
        public DtoAuthenticationData(DtoAuthenticationData other)
        {
            AuthenticationType = other.AuthenticationType;
            Login = other.Login;
            Password = other.Password;
            ChapLogin = other.ChapLogin;
            ChapPassword = other.ChapPassword;
            MChapName = other.MChapName;
            MChapSecret = other.MChapSecret;
        }

        public object Clone() => new DtoAuthenticationData(this);
    }
}
