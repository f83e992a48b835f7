using System.ComponentModel;
using System.Runtime.Serialization;

namespace MiveRel.MetricsStore.InterfaceProvider.Models.Account
{
    /// <summary>
    /// Login data view model.
    /// </summary>
    [DataContract]
    public class LoginData
    {
        /// <summary>
        /// Username login data.
        /// </summary>
        [DataMember(Name = "username")]
        public string Username { get; set; }

        /// <summary>
        /// Password login data.
        /// </summary>
        [DataMember(Name = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Autologin login data.
        /// </summary>
        [DefaultValue(false)]
        [DataMember(Name = "autologin")]
        public bool Autologin { get; set; }

        /// <summary>
        /// Auth token.
        /// </summary>
        [DefaultValue(null)]
        [DataMember(Name = "token")]
        public string Token { get; set; }

        /// <summary>
        /// Is token parameter has value.
        /// </summary>
        public bool IsTokenSet => !string.IsNullOrEmpty(Token);
    }
}
