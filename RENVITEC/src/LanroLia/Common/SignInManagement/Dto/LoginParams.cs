/*
 * Sign-in request body: a user name and password or a token, the account system to use, SSO data
 * and an autologin flag.
 */
using Authentication;

namespace LanroLia.Common.SignInManagement.Dto
{
    public class LoginParams : IAuthenticationData
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Token { get; set; }

        public string OriginSystem { get; set; }

        public IReadOnlyDictionary<string, string> SSOData { get; set; }

        public bool Autologin { get; set; }
    }
}
