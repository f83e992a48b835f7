/*
 * Bundles an authentication context, the issued tokens and a session uid into one sign-in result.
 */
using Authentication;

namespace LanroLia.Common.SignInManagement.Dto
{
    public class SignInContext
    {
        public AuthenticationContext AuthenticationContext { get; }

        public AuthTokens AuthTokens { get; }

        public string SessionUid { get; }

        public SignInContext(
            AuthenticationContext authenticationContext,
            AccessToken accessToken,
            RefreshToken refreshToken,
            string sessionUid)
        {
            AuthenticationContext = authenticationContext;
            SessionUid = sessionUid;
            // An AuthTokens wrapper is always created, so AuthTokens is never null even when both
            // tokens are null.
            AuthTokens = new AuthTokens(accessToken, refreshToken);
        }

        /// <summary>
        /// Authentication-only form in which both tokens and the session uid stay null.
        /// </summary>
        public SignInContext(AuthenticationContext authenticationContext)
            : this(authenticationContext, null, null, null)
        {

        }
    }
}
