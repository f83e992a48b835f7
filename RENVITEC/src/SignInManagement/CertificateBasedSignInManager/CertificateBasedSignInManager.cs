/*
 * Resolves a user session from a token for the "Miverel" authentication method only.
 * GetUserByToken reads the claims through the token manager, rejects any other method, looks up
 * the user id by name through the user data provider, and builds a session context. The token
 * validator exposed by this class is built from the same token manager, so claim reading and token
 * validation share one source of keys and settings.
 */
using AccountProvider;
using AccountProvider.Models;
using Common.SignInManagement.Dto;
using DraroVia.Common.Log;
using LanroLia.Common.SignInManagement;
using LanroLia.Common.SignInManagement.Dto;
using TokenManagement;
using SignInManagement;

namespace SignInManagement.CertificateBasedSignInManager
{
    public class CertificateBasedSignInManager : ISignInManager, ISessionTerminator
    {
        public ITokenValidator TokenValidator { get; }

        private ITokenManager _tokenManager;
        private IUserDataProvider _userDataProvider;

        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public CertificateBasedSignInManager(ITokenManager tokenManager, IUserDataProvider userDataProvider)
        {
            _tokenManager = tokenManager;
            _userDataProvider = userDataProvider;

            // The validator gets the same token manager, so signing key resolution, lifetime and
            // replay checks use the settings that this class reads claims with.
            TokenValidator = new CertificateBasedTokenValidator(tokenManager);
        }

        /// <summary>
        /// Removes session for the user by particular claim type and claim value.
        /// </summary>
        /// <param name="claimType">Claim type.</param>
        /// <param name="claimValue">Claim value.</param>
        public void RemoveSessionsByClaim(string claimType, string claimValue)
        {
            //Do nothing.
        }

        public SignInContext Login(LoginParams loginParams)
        {
            throw new NotImplementedException();
        }

        public Task<bool> LogoutAsync(string token)
        {
            throw new NotImplementedException();
        }

        public Task<AuthTokens> RenewJwtAsync(string token)
        {
            throw new NotImplementedException();
        }

        public UserSessionContext GetUserByToken(string token)
        {
            var tokenClaims = _tokenManager.ReadTokenClaims(token);

            // The comparison is exact and case-sensitive, so a method such as "miverel" is
            // rejected.
            if (!tokenClaims.AuthenticationMethod.Equals("Miverel"))
            {
                throw new NotImplementedException("The current sign in manager is only for 'Miverel' authentication.") ;
            }

            // An unknown user does not stop the session: the id falls back to an empty string.
            var userId = GetUserByName(tokenClaims.Username)?.Id ?? "";
            // With host "srv1" and user "admin" the name becomes "srv1/admin"; with a null or
            // empty host it stays "admin".
            var userName = string.IsNullOrEmpty(tokenClaims.UserHost) ? tokenClaims.Username : $"{tokenClaims.UserHost}/{tokenClaims.Username}";

            var userRole = tokenClaims.UserRole;
            var managementServerHost = tokenClaims.UserHost;
            var loginType = "OutsideSystem";

            // The login type is fixed and the last argument is always empty for this manager.
            return new UserSessionContext(userId, userName, loginType, userRole, managementServerHost, string.Empty);
        }

        private User GetUserByName(string username)
        {
            // Loads the whole user list on every call and returns the first exact, case-sensitive
            // name match, or null when none matches.
            return _userDataProvider.GetUsers().FirstOrDefault(p => p.Name == username);
        }
    }
}
