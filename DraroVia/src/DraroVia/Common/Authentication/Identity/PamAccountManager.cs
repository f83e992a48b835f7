/*
 * Authenticates users against a system account provider, then copies each authenticated user into
 * an in-memory user store before issuing sessions and tokens. Initialize with a platform
 * configuration must run first. It resolves the token manager, token validator, account provider
 * and session manager, and sets the initialized flag; the service-provider overload sets none of
 * these. Password login runs ValidateCredentials, opens a new session and issues a token. OTP
 * login checks a flow token before asking the provider. Name lookups go to the system provider,
 * while id lookups and renewals use the runtime store, and OnLogout removes the copied user from
 * that store.
 */
using System;
using NLog;
using DraroVia.Common.Authentication.AccountProviders;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.Identity.Stores;
using DraroVia.Common.Authentication.SessionManagement;
using DraroVia.Common.Authentication.Token;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO;
using DraroVia.Common.Log;

namespace DraroVia.Common.Authentication.Identity
{
    /// <summary>
    /// Event data for a user-added notification; the user is exposed as a readonly field set once
    /// in the constructor.
    /// </summary>
    public class UserAccountEventArgs : EventArgs
    {
        public readonly DtoUser UserInfo;

        public UserAccountEventArgs(DtoUser user) => UserInfo = user;
    }

    public class PamAccountManager : UserAccountManager
    {
        #region Public Members
        public const string ParameterNameIsFirstLogin = "IsFirstLogin";
        public const string ParameterNameDtoUser = "DtoUser";

        public PamAccountManager()
        {

        }

        /// <summary>
        /// Returns the instance without resolving any dependency or setting the initialized flag,
        /// so the configuration overload is still required before credentials can be checked.
        /// </summary>
        public override IAccountManager Initialize(IServiceProvider services)
        {
            return this;
        }

        public IAccountManager Initialize(IPlatformConfiguration cfg)
        {
            _logger.Info("Initialize manager");
            _tokenManager = cfg.GetServiceInstance<ITokenManager>();
            _tokenValidator = cfg.GetServiceInstance<ITokenValidator>();
            _systemAccountProvider = cfg.GetServiceInstance<ISystemAccountProvider>();
            _sessionManager = cfg.GetServiceInstance<IUserSessionManager>();
            // A fresh runtime store is created on every call, so calling Initialize again drops
            // any users copied into the previous one.
            _userStore = new UserRuntimeStore();

            _isInitialized = true;
            _logger.Info("Manager initialized");
            return this;
        }

        protected override DtoStatus ValidateCredentials(string username, string password)
        {
            if (!_isInitialized)
                throw new InvalidOperationException("Pam account manager isn't initialized");

            // Only a null user counts as failure; err then supplies the text appended to the
            // status message.
            DtoUser userInfo = _systemAccountProvider.AuthenticateUser(username, password, out var err);
            if (userInfo == null)
            {
                return DtoStatus.InvalidParameter("Authentication failed: " + err);
            }
            // check existense of user account, if was not found create new one
            var regRes = RegisterUserOrUpdate(userInfo.Name, password, userInfo.Id);
            // Because the provider's id is passed, an existing store entry with that id is updated
            // and otherwise a new entry is created under the same id; the store user returned has
            // IsAuthenticated set to true.
            if (!regRes.IsSuccess)
            {
                _logger?.Warn($"Failed to register user [Name:'{userInfo.UserName}']. Error ('{regRes.Message}')");
                return DtoStatus.GeneralError($"Failed to register user '{userInfo.UserName}'. Error ('{regRes.Message}')");
            }
            // find user in user store
            DtoUser osUser = regRes.GetResult<DtoUser>();
            if (osUser == null)
                return DtoStatus.GeneralError($"Failed to register user '{userInfo.UserName}'");

            return DtoStatus.Succeeded(osUser);
        }

        public override DtoStatus Login(string username, string password, bool autologin = false)
        {
            var res = ValidateCredentials(username, password);
            if (!res.IsSuccess)
                return res;

            var dtoUser = res.GetResult<DtoUser>();

            // The session is keyed on the store user's Uid, and the token carries that session id
            // so RenewJwt and Logout can find the session again.
            UserSession session = _sessionManager.CreateNewSession(dtoUser.Uid);
            DtoAuthResult authRes = _tokenManager.CreateNewToken(session.SessionUid, session.UserUid, username, false, autologin);
            _logger?.Info($"User is logged in [Name:'{username}'].");
            return DtoStatus.Succeeded(authRes);
        }

        public override DtoStatus LoginOTP(DtoLoginOTPParams loginParams)
        {
            // The flow token from GetFlowToken must match this username before the one-time
            // password goes to the provider; unlike password login, this path does not copy the
            // user into the runtime store.
            if (!_tokenValidator.ValidateFlowToken(loginParams.FlowToken, loginParams.Username))
            {
                return DtoStatus.GeneralError($"Failed to validate flow token for user '{loginParams.Username}'");
            }

            DtoUser user = _systemAccountProvider.AuthenticateUserWithOTP(loginParams.Username, loginParams.OneTimePassword, out var err);

            if (user == null)
            {
                return DtoStatus.InvalidParameter("Authentication with OTP failed: " + err);
            }

            UserSession session = _sessionManager.CreateNewSession(user.Uid);
            DtoAuthResult authRes = _tokenManager.CreateNewToken(session.SessionUid, session.UserUid, loginParams.Username, false, loginParams.Autologin);
            _logger?.Info($"User is logged in [Name:'{user.Name}'].");
            return DtoStatus.Succeeded(authRes);
        }

        public override DtoStatus RenewJwt(string token)
        {
            if (!_isInitialized)
                throw new InvalidOperationException("PamAccountManager isn't initialized");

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
                _logger?.Error($"User is not logged in [Id:'{claims.UserId}'].");
                return DtoStatus.InvalidParameter($"User '{claims.UserId}' is not logged in.");
            }

            // renew token
            var authRes = _tokenManager.RenewToken(token, claims.UserId);
            _logger?.Info($"User '{userInfo.Name}' logged in.");
            // Only the renewed access token is returned, under the "Token" key. A token whose
            // session was removed at logout fails the session check and never reaches renewal.
            return DtoStatus.Succeeded().AddResult(ParameterUserToken, authRes.AccessToken);
        }

        public override DtoUser FindUserByName(string name)
        {
            // Names resolve through the system provider, while the inherited FindUserById still
            // reads the runtime store.
            return _systemAccountProvider.GetUserInfo(name);
        }
        #endregion Public Members

        #region Protected Members

        /// <summary>
        /// Deletes the user's entry from the runtime store; the delete status is discarded.
        /// </summary>
        protected override void OnLogout(DtoUser user)
        {
            DeleteUser(user);
        }
        #endregion Protected Members
        #region Private Members

        /// <summary>
        /// Forwards to the base helper with this manager as sender.
        /// </summary>
        private void RaiseUserAddedEvent(DtoUser user)
            => RaiseUserAddedEvent(this, user);

        #endregion Private Members
    }
}
