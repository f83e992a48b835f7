/*
 * Immutable carrier for one login attempt: the username, password, origin system and single
 * sign-on data are set once in the constructor and exposed only through read-only properties.
 */
using AccountProvider;

namespace Authentication.CommonAccountProviders
{
    public class AuthenticationData : AccountProvider.IAuthenticationData
    {
        public string Username { get; }
        public string Password { get; }
        public string OriginSystem { get; }
        public AccountProvider.ISingleSignOnData SSOData { get; }
        /// <summary>
        /// No argument is checked, so null values are stored as given.
        /// </summary>
        public AuthenticationData(string username, string password, string originSystem, AccountProvider.ISingleSignOnData ssoData)
        {
            Username = username;
            Password = password;
            OriginSystem = originSystem;
            SSOData = ssoData;
        }
    }
}
