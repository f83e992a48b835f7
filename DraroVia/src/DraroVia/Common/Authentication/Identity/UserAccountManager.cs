/*
 * Base for account managers. It holds the shared token manager, session manager, user store and
 * logger, and implements the flows that do not depend on how credentials are checked. Subclasses
 * supply ValidateCredentials, password Login, OTP login and renewal, and must set the protected
 * dependencies and the initialized flag before the public methods are used. The parameter-based
 * Login chooses one of three paths: a flow token for MFA, a plain password login, or a token path
 * that registers the user and then either renews a refresh token or opens a fresh session. Logout,
 * WhoAmI and LoginUpdater work from token claims plus the session and token managers.
 */
using System;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using DraroVia.Common.Authentication.Token;
using NLog;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.SessionManagement;
using DraroVia.Common.DTO;
using DraroVia.Common.Log;
using DraroVia.Common.Authentication.AccountProviders;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;


namespace DraroVia.Common.Authentication.Identity
{
    public abstract class UserAccountManager : IAccountManager
    {
        #region Public Members
        /// <summary>
        /// Result keys for AddResult: renewals return the access token under the first and WhoAmI
        /// returns the user under the second.
        /// </summary>
        public const string ParameterUserToken = "Token";
        public const string ParameterUserName = "User";
        /// <summary>
        /// Claim type that LoginUpdater reads from updater tokens.
        /// </summary>
        private const string _updaterClaimId = "unique_name";

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler<UserAccountEventArgs> UserAdded = (sender, args) => { };

        public abstract IAccountManager Initialize(IServiceProvider services);
        /// <summary>
        /// Does nothing; dependencies and the initialized flag are left as they are.
        /// </summary>
        public void Uninitialize()
        {
        }
        public virtual DtoStatus Login(DtoLoginParams loginParams)
        {
            // check if token is not specified or is not validated
            if ((string.IsNullOrEmpty(loginParams.Token) || !loginParams.IsTokenValidated) && !loginParams.IsRenew)
            {
                if (loginParams.UseMFA)
                {
                    // Return flow token for next step (OTP verification)
                    return GetFlowToken(loginParams.Username, loginParams.Password);
                }
                
                // Normal JWT flow - username and password
                return Login(loginParams.Username, loginParams.Password, loginParams.Autologin);
            }

            // check existense of user account, if was not found create new one
            var regRes = RegisterUserOrUpdate(loginParams.Username, string.Empty);
            // With no id passed, RegisterUserOrUpdate calls RegisterUser with an empty password on
            // every token-path login.
            if (!regRes.IsSuccess)
            {
                _logger?.Warn($"Failed to register user [Name:'{loginParams.Username}']. Error ('{regRes.Message}')");
                return DtoStatus.GeneralError($"Failed to register user '{loginParams.Username}'. Error ('{regRes.Message}')");
            }

            // find user in user store
            var userInfo = FindUserByName(loginParams.Username);

            // use ad credentials or renew token
            DtoAuthResult authRes = null;
            // renew token
            if (loginParams.IsRenew)
            {
                // The refresh token must carry a valid platform signature and be unexpired before
                // the token manager renews it for the looked-up user's Uid.
                if (ReadSignedToken(loginParams.RefreshToken) == null)
                    return DtoStatus.InvalidParameter("Failed to renew token. Invalid token.");
                authRes = _tokenManager.RenewToken(loginParams.RefreshToken, userInfo.Uid);
            }
            // first logging
            else
            {
                // Falls back to the username as the session's user id when the store lookup
                // returned null.
                var session = _sessionManager.CreateNewSession(userInfo?.Uid ?? loginParams.Username);
                authRes = _tokenManager.CreateNewToken(session.SessionUid, session.UserUid, loginParams.Username, true, loginParams.Autologin);
            }
            _logger?.Debug($"User [Name:'{userInfo?.Name ?? loginParams.Username}'] logged in.");
            return DtoStatus.Succeeded(authRes);
        }

        /// <summary>
        /// First step of MFA. It checks credentials but creates no session. The result holds only a
        /// flow token bound to the user's Uid and Name, which LoginOTP later checks against the
        /// username.
        /// </summary>
        public virtual DtoStatus GetFlowToken(string username, string password)
        {
            var res = ValidateCredentials(username, password);
            if (!res.IsSuccess)
                return res;

            var dtoUser = res.GetResult<DtoUser>();
            string flowToken = _tokenManager.CreateFlowToken(dtoUser.Uid, dtoUser.Name);
            _logger.Info($"User has successfully acquired a flow token. [username:'{username}']");

            var authRes = new DtoAuthResult
            {
                FlowToken = flowToken
            };

            return DtoStatus.Succeeded(authRes);
        }
        /// <summary>
        /// Removes the token's session and revokes every token tied to it, so RenewJwt's session
        /// check fails afterwards for any token from that session.
        /// </summary>
        public virtual DtoStatus Logout(string token)
        {
            CheckIsInitialized();
            // read token claims
            var claims = _tokenManager.ReadTokenClaims(token);

            // update session
            _sessionManager.RemoveSession(claims.SessionId);
            _tokenManager.RevokeAllTokensForSession(claims.SessionId);
            _logger.Info($"User logged out.");
            return DtoStatus.Succeeded();
        }

        public virtual DtoStatus Register(string username, string password)
        {
            CheckIsInitialized();

            // A null store also yields null here and ends in the failure status.
            var userInfo = _userStore?.RegisterUser(username, password);

            if (userInfo == null)
            {
                _logger.Error($"Failed to register user [Name:'{username}']");
                return DtoStatus.GeneralError($"Failed to register user '{username}'");
            }
            _logger?.Info($"User registered [Name:'{userInfo.UserName}'].");
            return DtoStatus.Succeeded(userInfo);
        }

        /// <summary>
        /// Builds the user from token claims alone, without reading the store; both the user id and
        /// subject claims must be non-empty.
        /// </summary>
        public virtual DtoStatus WhoAmI(string token)
        {
            CheckIsInitialized();

            // try to read token and get user id
            var claims = _tokenManager.ReadTokenClaims(token);

            if (String.IsNullOrEmpty(claims.UserId) || String.IsNullOrEmpty(claims.Subject))
            {
                return DtoStatus.GeneralError($"Failed to find user information in JWT token.");
            }

            var userInfo = new DtoUser { Id = claims.UserId, Name = claims.Subject };

            return DtoStatus.Succeeded().AddResult(ParameterUserName, userInfo);
        }

        protected void RaiseUserAddedEvent(IAccountManager sender, DtoUser user)
            => UserAdded(sender, new UserAccountEventArgs(user));

        protected virtual void OnLogout(DtoUser user)
        {
            // default implementation does nothing
        }

        /// <summary>
        /// Both lookups block on the store's async methods without cancellation.
        /// </summary>
        public virtual DtoUser FindUserByName(string name)
        {
            return _userStore.FindByNameAsync(name, CancellationToken.None).Result;
        }

        public virtual DtoUser FindUserById(string id)
        {
            return _userStore.FindByIdAsync(id, CancellationToken.None).Result;
        }

        /// <summary>
        /// Signs in an updater from a platform-signed token. Its unique_name claim serves as the
        /// session user id, the token user id and the token username alike. Unlike the other flows,
        /// bad input throws instead of returning a failure status.
        /// </summary>
        public DtoStatus LoginUpdater(string updaterToken)
        {
            var decToken = ReadSignedToken(updaterToken);
            if (decToken == null)
                throw new InvalidOperationException("Failed to parse or validate JWT");

            string uniqueUserId = decToken.Claims.FirstOrDefault(c => c.Type.Equals(_updaterClaimId))?.Value;
            if (String.IsNullOrEmpty(uniqueUserId))
            {
                _logger.Error("Failed to get 'unique_name' parameter from JWT claims");
                throw new InvalidOperationException("Failed to get 'unique_name' parameter from JWT claims");
            }

            var session = _sessionManager.CreateNewSession(uniqueUserId);
            var authRes = _tokenManager.CreateNewToken(session.SessionUid, uniqueUserId, uniqueUserId, true, false);

            return DtoStatus.Succeeded(authRes);
        }

        #endregion Public Members

        #region Protected Members
        protected bool _isInitialized = false;
        /// <summary>
        /// Static, so one logger is shared by every manager instance.
        /// </summary>
        protected static readonly NLog.ILogger _logger = DraroVia.Common.Log.PlatformLogManager.GetDefaultLogger();

        protected ITokenManager _tokenManager;
        protected ITokenValidator _tokenValidator;
        protected IUserSessionManager _sessionManager;
        protected IPlatformUserStore _userStore;
        protected ISystemAccountProvider _systemAccountProvider;


        /// <summary>
        /// Must return a succeeded status carrying a DtoUser, which Login and GetFlowToken read
        /// with GetResult.
        /// </summary>
        protected abstract DtoStatus ValidateCredentials(string username, string password);
        public abstract DtoStatus Login(string username, string password, bool autologin = false);
        public abstract DtoStatus LoginOTP(DtoLoginOTPParams loginParams);
        public abstract DtoStatus RenewJwt(string token);

        /// <summary>
        /// Maps a failed identity result to a general error built from its error list.
        /// </summary>
        protected DtoStatus DeleteUser(DtoUser user)
        {
            // correct data storage if was defined
            var deleteRes = _userStore.DeleteAsync(user, CancellationToken.None).Result;
            if (!deleteRes.Succeeded)
            {
                return DtoStatus.GeneralError(deleteRes.Errors?.ToString());
            }
            return DtoStatus.Succeeded();
        }

        /// <summary>
        /// Chooses one of three store calls. With no id, a new user is registered. An id already in
        /// the store updates that user, and an unknown id registers a new user under that id. The
        /// stored user is then flagged IsAuthenticated from isLoggedIn, which defaults to true.
        /// </summary>
        protected DtoStatus RegisterUserOrUpdate(string userName, string password, string id = null, bool isLoggedIn = true)
        {
            DtoUser user;
            if (id == null)
            {
                user = _userStore.RegisterUser(userName, password);
            }
            else
            {
                // Check if user exists
                var existingUser = FindUserById(id);
                if (existingUser != null)
                {
                    // Update existing user
                    user = _userStore.UpdateUser(id, userName, password);
                }
                else
                {
                    // Create new user with specified ID
                    user = _userStore.RegisterUser(userName, password, id: id);
                }
            }
            
            if (user == null)
            {
                return DtoStatus.GeneralError($"Failed to save user information in user store");
            }
            user.IsAuthenticated = isLoggedIn;
            return DtoStatus.Succeeded(user);
        }

        /// <summary>
        /// Reads a token signed with the platform's sign-in key and not expired, otherwise returns null.
        /// </summary>
        protected JwtSecurityToken ReadSignedToken(string token)
        {
            // Issuer and audience are not checked; only the signature against the token
            // generator's key and the library's default lifetime check apply.
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                IssuerSigningKey = _tokenManager.TokenGenerator.SignInKey
            };
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(token, validationParameters, out SecurityToken validatedToken);
                return validatedToken as JwtSecurityToken;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is SecurityTokenException)
            {
                // Malformed input and signature or expiry failures map to null; other exceptions
                // propagate to the caller.
                return null;
            }
        }

        protected virtual void CheckIsInitialized()
        {
            if (!_isInitialized)
                throw new InvalidOperationException("ApplianceManager isn't initialized");
        }
        #endregion Protected Members
    }
}
