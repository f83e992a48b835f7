/*
 * Authenticates users with ASP.NET Core Identity's SignInManager against the platform user store,
 * then issues sessions and JWTs through the shared token and session managers. Both Initialize
 * overloads are needed. The service-provider overload supplies the SignInManager. The
 * configuration overload supplies the token manager, session manager and user store, and sets the
 * initialized flag. Login runs ValidateCredentials, creates a session keyed on the user's Uid and
 * issues a token. Renewal requires the token's session to still exist and its user to be in the
 * store. OTP login is not supported.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.SessionManagement;
using DraroVia.Common.Authentication.Token;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO;
using DraroVia.Common.Log;
using DraroVia.DTO;
using ILogger = NLog.ILogger;

namespace DraroVia.Common.Authentication.Identity
{
    public class PlatformAccountManager : UserAccountManager
    {
        /// <summary>
        /// Resolved from the service provider; it stays null if that Initialize overload is not
        /// called or the service is not registered.
        /// </summary>
        private SignInManager<DtoUser> _signInManager;

        public PlatformAccountManager()
        {

        }

        public override IAccountManager Initialize(IServiceProvider services)
        {
            _signInManager = services.GetService<SignInManager<DtoUser>>();
            return this;
        }

        public IAccountManager Initialize(IPlatformConfiguration cfg)
        {
            _tokenManager = cfg.GetServiceInstance<ITokenManager>();
            _sessionManager = cfg.GetServiceInstance<IUserSessionManager>();
            _userStore = cfg.GetServiceInstance<IPlatformUserStore>();
            _isInitialized = true;
            return this;
        }

        protected override DtoStatus ValidateCredentials(string username, string password)
        {
            if (!_isInitialized)
                throw new InvalidOperationException("ApplianceManager isn't initialized");

            // find user
            DtoUser user = FindUserByName(username);
            if (user == null)
            {
                _logger?.Warn($"Failed to login user [Name:'{username}'].");
                return DtoStatus.InvalidParameter($"User '{username}' failed to login.");
            }

            // verify password
            var hashVerRes = _signInManager?.PasswordSignInAsync(username, password, false, false).Result;
            if (hashVerRes == null || !hashVerRes.Succeeded)
            {
                return DtoStatus.InvalidParameter($"User '{username}' failed to login')");
            }

            return DtoStatus.Succeeded(user);
        }

        public override DtoStatus Login(string username, string password, bool autologin = false)
        {
            var res = ValidateCredentials(username, password);
            if (!res.IsSuccess)
                return res;

            var user = res.GetResult<DtoUser>();

            UserSession session = _sessionManager.CreateNewSession(user.Uid);
            DtoAuthResult authRes = _tokenManager.CreateNewToken(session.SessionUid, session.UserUid, username, false, autologin);
            var result = DtoStatus.Succeeded(authRes);
            _logger?.Info($"User [Name:'{user.Name}'] logged in.");
            return result;
        }

        public override DtoStatus LoginOTP(DtoLoginOTPParams loginParams)
        {
            // Always throws, so the OTP step that follows a flow-token login cannot be completed
            // with this manager.
            throw new NotSupportedException();
        }

        public override DtoStatus RenewJwt(string token)
        {
            // read token claims
            var claims = _tokenManager.ReadTokenClaims(token);

            // validate session
            var isSessionValid = _sessionManager.ValidateSession(claims.SessionId, claims.UserId);
            if (!isSessionValid)
                return DtoStatus.InvalidParameter("Failed to renew token. Invalid token.");

            // validate user credentials
            var userInfo = FindUserById(claims.UserId);
            if (userInfo == null)
            {
                _logger?.Warn($"User '{claims.UserId}' failed to login.");
                return DtoStatus.InvalidParameter($"User '{claims.UserId}' failed to login.");
            }

            // renew token
            var authRes = _tokenManager.RenewToken(token, claims.UserId);
            // done
            _logger?.Info($"User '{userInfo.Name}' logged in.");
            // Only the renewed access token is returned, under the "Token" key, not a full auth
            // result.
            return DtoStatus.Succeeded().AddResult(ParameterUserToken, authRes.AccessToken);
        }

        private void RaiseUserAddedEvent(DtoUser user)
            => RaiseUserAddedEvent(this, user);

        /// <summary>
        /// These three expose the signing key, issuer and audience held by the token manager's
        /// generator; they need the configuration Initialize to have run.
        /// </summary>
        public SecurityKey GetSignInKey()
            => _tokenManager.TokenGenerator.SignInKey;

        public string GetIssuer()
            => _tokenManager.TokenGenerator.Issuer;

        public string GetAudience()
            => _tokenManager.TokenGenerator.Audience;
    }
}
