/*
 * Routes each authentication request to one of two IAuthenticate implementations supplied at
 * construction: a request carrying a token goes to the token authenticator, any other to the
 * account authenticator, and the chosen one's result is returned unchanged.
 */
using Authentication;

namespace Authentication.Orchestration {
    public class AuthenticationOrchestrator : IAuthenticate {
        private IAuthenticate _accountAuthentication;
        private IAuthenticate _tokenAuthentication;

        public AuthenticationOrchestrator(IAuthenticate accountAuthentication, IAuthenticate tokenAuthentication) {
            _accountAuthentication = accountAuthentication;
            _tokenAuthentication = tokenAuthentication;
        }

        public AuthenticationContext Authenticate(IAuthenticationData authenticationData) {
            if (NeedUseTokenAuthenticate(authenticationData)) {
                return _tokenAuthentication.Authenticate(authenticationData);
            }

            return _accountAuthentication.Authenticate(authenticationData);
        }

        /// <summary>
        /// Only null or empty tokens count as absent, so a whitespace-only token still takes the
        /// token path.
        /// </summary>
        bool NeedUseTokenAuthenticate(IAuthenticationData authenticationData) {
            return !string.IsNullOrEmpty(authenticationData.Token);
        }
    }
}
