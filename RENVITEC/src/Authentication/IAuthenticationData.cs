using System.Collections.Generic;

namespace Authentication
{
    /// <summary>
    /// Holds fields for both password login and SSO token login. The IAuthenticate implementation
    /// decides which of them it reads.
    /// </summary>
    public interface IAuthenticationData
    {
        /// <summary>
        /// username to login
        /// </summary>
        string Username { get; }
        /// <summary>
        /// password to login
        /// </summary>
        string Password { get; }

        /// <summary>
        /// SSO token to login
        /// </summary>
        string Token { get; }

        /// <summary>
        /// origin system of login
        /// </summary>
        string OriginSystem { get; }

        /// <summary>
        /// data of SSO
        /// </summary>
        IReadOnlyDictionary<string, string> SSOData { get; }
    }
}
