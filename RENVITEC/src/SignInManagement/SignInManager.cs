/*
 * Handles the sign-in lifecycle for Bearer authentication. Login authenticates the user, opens a
 * session, and issues a short-lived access token plus a refresh token tied to that session.
 * Renewal exchanges a refresh token for a new access token while the session still exists. Reusing
 * an already-used refresh token revokes the whole session. Logout and claim-based removal delete
 * sessions together with their refresh tokens.
 */
using System;
using System.Threading.Tasks;
using Authentication;
using NLog;
using RefreshTokenManagement;
using SignInManagement.Session;
using Common.SignInManagement.Dto;
using DraroVia.Common.Log;
using LanroLia.Common.SignInManagement;
using LanroLia.Common.SignInManagement.Dto;
using LanroLia.Core.Common.Authorization;
using DraroVia.DTO;
using DraroVia.Utils.Serialization;
using TokenManagement;
using UserManagement.DTO;
using AccountProvider;
using UserSessionContext = Common.SignInManagement.Dto.UserSessionContext;
using UserContext = Common.SignInManagement.Dto.UserContext;

namespace SignInManagement
{
    internal class SignInManager : ISignInManager, ISessionTerminator
    {
        /// <summary>
        /// Two hours. Used for refresh tokens when Autologin is off.
        /// </summary>
        private const double ShortRefreshTokenLifetimeMinutes = 120;
        private const double LongRefreshTokenLifetimeMinutes = 43200;  // 30 days in minutes
        /// <summary>
        /// Access tokens expire after five minutes, so clients must renew them through
        /// RenewJwtAsync with the refresh token.
        /// </summary>
        private const double AccessTokenLifeTimeMinutes = 5;
        private const string AuthenticationScheme = "Bearer";

        private readonly IAuthenticate _authenticator;
        private readonly SessionsManager _sessionsManager;
        private readonly ITokenManager _tokenManager;
        private readonly IAuthorization _authorization;
        private readonly IHostDataProvider _hostDataProvider;
        private readonly IRefreshTokenManager _refreshTokenManager;
        private readonly IAuthEntitiesCleaner _authEntitiesCleaner;

        public ITokenValidator TokenValidator { get; }

        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();


        public SignInManager(IAuthenticate authenticator,
                             SessionsManager sessionsManager,
                             ITokenManager tokenManager,
                             IAuthorization authorization,
                             IHostDataProvider hostDataProvider,
                             IRefreshTokenManager refreshTokenManager,
                             IAuthEntitiesCleaner authEntitiesCleaner)
        {
            _authenticator = authenticator;
            _sessionsManager = sessionsManager;
            _tokenManager = tokenManager;
            _authorization = authorization;
            _hostDataProvider = hostDataProvider;
            _refreshTokenManager = refreshTokenManager;
            _authEntitiesCleaner = authEntitiesCleaner;

            TokenValidator = new TokenValidator(_sessionsManager, tokenManager);

            // GetResult blocks the constructor until the first cleaning finishes and rethrows its
            // exception, so construction fails if that cleaning fails.
            _authEntitiesCleaner.CleanAsync().GetAwaiter().GetResult();
            // The loop cleans once more right away, because it cleans before its first delay.
            _authEntitiesCleaner.StartAutoCleaner();
        }

        public SignInContext Login(LoginParams loginParams)
        {
            _logger.Info($"User login. [Login: '{loginParams.Username}, Origin: {loginParams.OriginSystem}, Autologin: {loginParams.Autologin}']");

            var authResult = _authenticator.Authenticate(loginParams);

            // A result that reports success but has no user context is still treated as a failed
            // login.
            if (!authResult.Successfully || authResult.UserContext == null)
            {
                _logger.Warn($"User '{loginParams.Username}' failed to login: '{authResult.ErrorMessage}'.");
                return new SignInContext(authResult);
            }

            // The role comes from the authorization component, and a null domain becomes an empty
            // string.
            var user = GetUserContext(authResult.UserContext);
            try
            {
                // Order matters here. Both tokens carry the session id, so the session must exist
                // before either token is made.
                var session = CreateUserSession(user, authResult.Claims);
                var accessToken = CreateUserToken(session);
                var refreshToken = CreateRefreshToken(session, loginParams.Autologin);

                _logger.Info($"User '{user?.Name}' login completed. [Login: '{loginParams.Username}, Autologin: {loginParams.Autologin}', SessionClaims: {authResult.Claims.ToJsonNew()}]");

                // The returned task is not awaited, so login does not wait for cleaning. Cleaning
                // happens only if the configured interval has passed since the last one.
                _authEntitiesCleaner.CleanIfNeedAsync();

                return new SignInContext(authResult, 
                    accessToken, new LanroLia.Common.SignInManagement.Dto.RefreshToken(refreshToken.Value), 
                    session.SessionUid);
            }
            catch (InvalidOperationException e)
            {
                _logger.Warn($"User sessin creation error. [User: '{loginParams.Username}', Name: '{user?.Name}', Error message: '{e.Message}'.]");
                return new SignInContext(authResult);
            }
            catch (ArgumentException e)
            {
                _logger.Warn($"User sessin creation error. [User: '{loginParams.Username}', Name: '{user?.Name}', Error message: '{e.Message}'.]");
                return new SignInContext(authResult);
            }
        }

        public async Task<bool> LogoutAsync(string token)
        {
            _logger.Debug("User logout.");
            // The session id comes from the token's claims. A token without a session id makes
            // RevokeSessionAsync throw ArgumentException. Otherwise logout returns true once
            // revocation completes.
            var claims = _tokenManager.ReadTokenClaims(token);

            _logger.Trace($"User logout. [Username: '{claims.Username}', Authorization type: '{claims.AuthenticationMethod}']");

            string sessionId = claims.SessionId;

            await RevokeSessionAsync(sessionId);

            return true;
        }


        public Task<AuthTokens> RenewJwtAsync(string token)
        {
            _logger.Info($"Renew JWT user token.");
            // The status returned here is mapped by the handler to new tokens, to null, or to an
            // exception.
            var refreshResult = _refreshTokenManager.TryUseRefreshToken(token);

            return HandleRefreshTokenResultAsync(refreshResult);
        }

        public UserSessionContext GetUserByToken(string token)
        {
            var claims = _tokenManager.ReadTokenClaims(token);
            // Equals on strings is ordinal and case-sensitive, so only an exact "Bearer" passes.
            // For example, "bearer" throws.
            if (!claims.AuthenticationMethod.Equals(AuthenticationScheme))
            {
                throw new NotImplementedException($"The current sign in manager is only for '{AuthenticationScheme}' authentication.");
            }

            var session = _sessionsManager.FindUserSession(claims.SessionId);

            // A missing session, or one without a user, yields null rather than an exception.
            if (session?.User == null)
            {
                return null;
            }

            // The role is taken from the token claims, not from the stored session. The host name
            // comes from the host data provider.
            var role = claims.UserRole;
            var host = _hostDataProvider.GetHostName();
            var context = new UserSessionContext(session.User, role, host, session.SessionUid);

            return context;
        }

        public void RemoveSessionsByClaim(string claimType, string claimValue)
        {
            // Sessions are removed first. The returned list then drives refresh-token revocation,
            // so a session not in that list keeps its refresh tokens.
            var sessions = _sessionsManager.RemoveSessionsByClaim(claimType, claimValue);
            foreach (var session in sessions)
            {
                _refreshTokenManager.RevokeRefreshTokensForSession(session.SessionUid);
            }
        }
        
        private UserSession CreateUserSession(UserContext user, System.Security.Claims.Claim[] claims)
        {
            _logger.Info($"User session creating. [Name: {user.Name}, Origin: {user.OriginSystem}, Id: {user.Id}]");
            // The session records the Bearer scheme. CreateUserToken copies it into the token, and
            // GetUserByToken later checks it.
            var session = _sessionsManager.CreateNewSession(user, AuthenticationScheme, claims);
            _logger.Info($"User session created. [Name: {user.Name}, Origin: {user.OriginSystem}, Id: {user.Id}, SessionId: {session.SessionUid}]");
            return session;
        }

        private AccessToken CreateUserToken(UserSession session)
        {
            _logger.Info($"Access token creation. [Username: {session.User.Name}, SessionId: {session.SessionUid}]");
            // The session id links the token to stored state. TokenValidator checks it together
            // with the username on every validation.
            var tokenClaims = new TokenClaims
            {
                Username = session.User.Name,
                UserHost = session.User.HostName,
                UserRole = session.User.Role,
                AuthenticationMethod = session.AuthenticationMethod,
                LifeTimeInMinutes = AccessTokenLifeTimeMinutes,
                SessionId = session.SessionUid
            };
            return new AccessToken(_tokenManager.CreateToken(tokenClaims));
        }

        private RefreshTokenManagement.RefreshToken CreateRefreshToken(UserSession session, bool useLongLifetime)
        {
            _logger.Info($"Refresh token creation. [Username: {session.User.Name}, SessionId: {session.SessionUid}, UseLongLifeTime: {useLongLifetime}]");
            // Example: Autologin true gives 43200 minutes (30 days); false gives 120 minutes (two
            // hours).
            var lifeTimeInMinutes = useLongLifetime ? LongRefreshTokenLifetimeMinutes : ShortRefreshTokenLifetimeMinutes;

            // The refresh token carries only its lifetime and the session id, no user data.
            var claims = new TokenClaims
            {
                LifeTimeInMinutes = lifeTimeInMinutes,
                SessionId = session.SessionUid
            };

            return _refreshTokenManager.CreateRefreshToken(claims);
        }

        private UserContext GetUserContext(Authentication.UserContext user)
        {
            var role = _authorization.GetUserRole(user);
            // The role is resolved from the authentication-side user before that user is wrapped
            // into the sign-in user context.
            return new UserContext(user, role, user.Domain ?? string.Empty);
        }

        private async Task RevokeSessionAsync(string sessionId)
        {
            _logger.Info($"Revoke session with id '{sessionId}'.");

            // Checked before any removal, so an empty id changes nothing. Refresh tokens are
            // removed before the session itself.
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentException(nameof(sessionId));
            }

            await _refreshTokenManager.RemoveRefreshTokensForSessionAsync(sessionId);
            _sessionsManager.RemoveSession(sessionId);
        }

        private AccessToken RenewAccessToken(string sessionId)
        {
            _logger.Info($"Renew access token for session '{sessionId}'.");
            // Returns null when the session has been removed, for example after logout, even if
            // the refresh token was accepted.
            var session = _sessionsManager.FindUserSession(sessionId);
            if (session == null)
            {
                _logger.Warn($"Failed to renew token. Invalid session.");
                return null;
            }

            // The new five-minute token is built from the stored session, so its username and role
            // come from the session.
            AccessToken token = CreateUserToken(session);

            _logger?.Info($"Renew JWT token for user '{session.User.Id}' completed. [SessionId: {sessionId} Username: {session.User.Name}, Origin: {session.User.OriginSystem}]");

            return token;
        }
        
        private async Task<AuthTokens> HandleRefreshTokenResultAsync(UseRefreshTokenResult refreshResult)
        {
           // Ok returns both tokens. Used revokes the session and returns null. NotFound and
           // Expired return null. Any other status throws.
           switch (refreshResult.Status)
            {
                case RefreshTokenStatus.Ok:
                    if (refreshResult.NewRefreshToken == null)
                        throw new Exception("New refresh token is null");
                    return HandleRefreshTokenSuccessResult(refreshResult.NewRefreshToken);
                    
                case RefreshTokenStatus.Used:
                    return await HandleRefreshTokenIsUsedResultAsync(refreshResult);
                    
                case RefreshTokenStatus.NotFound:
                    return HandleRefreshTokenNotFoundResult(refreshResult);
                    
                case RefreshTokenStatus.Expired:
                    return HandleRefreshTokenExpiredResult(refreshResult);
                    
                default:
                    throw new Exception("Internal error: unsupported refresh token status detected.");
            }
        }
        
        private AuthTokens HandleRefreshTokenSuccessResult(RefreshTokenManagement.RefreshToken refreshToken)
        {
            _logger.Info(
                $"Handle successfully refresh token result. [RefreshTokenUid: {refreshToken.Uid}, SessionUid: {refreshToken.SessionId}]");
            
            string sessionId = refreshToken.SessionId;
            var accessToken = RenewAccessToken(sessionId);
            // If the session is gone, the access token is null, but the new refresh token is still
            // returned.
            return new AuthTokens(accessToken, new LanroLia.Common.SignInManagement.Dto.RefreshToken(refreshToken.Value));
        }

        private async Task<AuthTokens> HandleRefreshTokenIsUsedResultAsync(UseRefreshTokenResult refreshResult)
        {
            // The used token may be missing, which leaves the session id null. RevokeSessionAsync
            // then throws ArgumentException instead of revoking anything.
            string sessionId = refreshResult.UsedRefreshToken?.SessionId;
            _logger.Error($"Refresh token has already been used. [SessionId: {sessionId}]");
            await RevokeSessionAsync(sessionId);
            return null;
        }

        /// <summary>
        /// Only logs and returns null; the session is left untouched.
        /// </summary>
        private AuthTokens HandleRefreshTokenNotFoundResult(UseRefreshTokenResult refreshResult)
        {
            _logger.Error("Refresh token not found.");
            return null;
        }
        
        

        private AuthTokens HandleRefreshTokenExpiredResult(UseRefreshTokenResult refreshResult)
        {
            _logger.Error("Refresh token is expired.");
            return null;
        }
    }
}
