/*
 * Routes sign-in, logout, token renewal and user lookup to one of two account managers, and keeps
 * its own in-memory failed-login counts and lockouts per username. The constructor registers the
 * shared token services and a system account provider, then defers creating both managers until
 * first use. ManagerFor picks the platform manager when the platform store knows the name and the
 * system manager otherwise. Each username/password and OTP login passes through CountAttempt,
 * which refuses locked-out names, clears the count on success and increments it on failure. A name
 * is locked once its count reaches the identity default maximum. Lockouts live only in this
 * instance's dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using DraroVia.Common.Authentication;
using DraroVia.Common.Authentication.AccountProviders;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.Identity;
using DraroVia.Common.Authentication.SessionManagement;
using DraroVia.Common.Authentication.Token;
using DraroVia.Common.Configuration;
using DraroVia.Common.DTO;
using DraroVia.Common.Log;
using DraroVia.Core.Appliance.SystemAccounts;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DraroVia.Core.Services
{
    /// <summary>
    /// Platform sign-in engine. Users of the platform user store are served by <see cref="PlatformAccountManager"/>,
    /// all other names are system (Linux/PAM) accounts served by <see cref="PamAccountManager"/>.
    /// Both share the token manager and the user sessions of <see cref="AuthenticationService"/>.
    /// </summary>
    public class AuthorizationService : IAuthorizationService, IAccountLockoutService
    {
        /// <summary>
        /// Only read for its defaults (ASP.NET Core Identity: 5 failed attempts, 5-minute lockout).
        /// </summary>
        private static readonly LockoutOptions DefaultLockout = new LockoutOptions();
        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly IPlatformConfiguration _cfg;
        private readonly Lazy<PlatformAccountManager> _platformAccounts;
        private readonly Lazy<PamAccountManager> _systemAccounts;
        /// <summary>
        /// Keyed with the default case-sensitive string comparison, so "Alice" and "alice" are
        /// counted separately. Failures is the count since the last success or lockout. Until is
        /// the lockout end, and DateTimeOffset.MinValue means never locked.
        /// </summary>
        private readonly ConcurrentDictionary<string, (int Failures, DateTimeOffset Until)> _lockouts = new ConcurrentDictionary<string, (int, DateTimeOffset)>();

        /// <summary>
        /// Raised only by RegisterUser, after a successful registration.
        /// </summary>
        public event Action<DtoUser> UserAdded;

        public AuthorizationService(IPlatformConfiguration cfg)
        {
            _cfg = cfg;
            // Same registrations as AuthenticationService, so the token services exist whichever
            // of the two is built first.
            AuthenticationService.RegisterTokenServices(cfg);
            cfg.RegisterService<ISystemAccountProvider>(c => SystemAccountManagerProvider.GetDefaultProvider());

            // Managers are set up at first use: their token services need the auth certificates
            _platformAccounts = new Lazy<PlatformAccountManager>(() =>
            {
                // With PublicationOnly, concurrent first uses may each build a manager but only
                // one is kept. An exception from this factory is not cached, so the next access
                // tries again.
                var manager = new PlatformAccountManager();
                manager.Initialize(cfg);
                var services = new ServiceCollection();
                services.AddLogging();
                services.AddAuthenticationCore();
                // Gives the private identity container the store instance that the configuration
                // resolves at this moment.
                services.AddSingleton<IUserStore<DtoUser>>(cfg.GetServiceInstance<IPlatformUserStore>());
                services.AddIdentityCore<DtoUser>().AddSignInManager<PlatformSignInManager>();
                // This second Initialize hands the manager the identity container built just
                // above, which provides PlatformSignInManager.
                manager.Initialize(services.BuildServiceProvider());
                return manager;
            }, LazyThreadSafetyMode.PublicationOnly);
            _systemAccounts = new Lazy<PamAccountManager>(() =>
            {
                var manager = new PamAccountManager();
                manager.Initialize(cfg);
                return manager;
            }, LazyThreadSafetyMode.PublicationOnly);
        }

        private ITokenManager TokenManager => _cfg.GetServiceInstance<ITokenManager>();

        private PlatformAccountManager PlatformAccounts => _platformAccounts.Value;

        private PamAccountManager SystemAccounts => _systemAccounts.Value;

        /// <summary>
        /// Each call queries the platform store, and the first call creates the platform manager.
        /// For example, a name in the platform store goes to the platform manager, while an unknown
        /// name or null goes to the system manager.
        /// </summary>
        private UserAccountManager ManagerFor(string username)
            => username != null && PlatformAccounts.FindUserByName(username) != null ? PlatformAccounts : SystemAccounts;

        public void Initialize(IServiceProvider services)
        {
            // Reading the properties creates both managers first, so the platform manager gets
            // this provider after the private one from its factory.
            PlatformAccounts.Initialize(services);
            SystemAccounts.Initialize(services);
        }

        public DtoStatus Login(string username, string password, bool autologin = false)
            => CountAttempt(username, m => m.Login(username, password, autologin));

        public DtoStatus Login(DtoLoginParams loginParams)
            => CountAttempt(loginParams.Username, m => m.Login(loginParams));

        public DtoStatus LoginOTP(DtoLoginOTPParams loginParams)
        {
            try
            {
                // A NotSupportedException from the manager escapes CountAttempt before a failure
                // is counted, so refused OTP logins never add to the lockout count.
                return CountAttempt(loginParams.Username, m => m.LoginOTP(loginParams));
            }
            catch (NotSupportedException)
            {
                return DtoStatus.InvalidParameter($"User '{loginParams.Username}' can't log in with a one-time password");
            }
        }

        public void ValidateOTP(string username, string OTP)
        {
            // Checks against the system account provider directly, whichever manager owns the
            // name, and without lockout counting; a null result means failure.
            if (_cfg.GetServiceInstance<ISystemAccountProvider>().AuthenticateUserWithOTP(username, OTP, out string error) == null)
            {
                _logger.Warn($"OTP validation failed [Name:'{username}']. Error ('{error}')");
                throw new InvalidCredentialException(string.Format(Messages.Auth.FailedToValidateOTP, username));
            }
        }

        public bool Logout(string token)
        {
            try
            {
                // The token's subject chooses the manager. An ArgumentException, for example from
                // an unreadable token, yields false instead of propagating.
                return ManagerFor(TokenManager.ReadTokenClaims(token).Subject).Logout(token).IsSuccess;
            }
            catch (ArgumentException ex)
            {
                _logger.Warn($"Logout failed: {ex.Message}");
                return false;
            }
        }

        public string RenewJwt(string token)
        {
            try
            {
                DtoStatus res = ManagerFor(TokenManager.ReadTokenClaims(token).Subject).RenewJwt(token);
                // The renewed token is read from the status result stored under
                // ParameterUserToken.
                return res.IsSuccess ? res.GetResult<string>(UserAccountManager.ParameterUserToken) : null;
            }
            catch (ArgumentException ex)
            {
                _logger.Warn($"Token renewal failed: {ex.Message}");
                return null;
            }
        }

        public DtoUser RegisterUser(string username, string password)
        {
            // New users always go to the platform store; on failure the status is dropped and the
            // caller gets null.
            DtoStatus res = PlatformAccounts.Register(username, password);
            if (!res.IsSuccess)
                return null;

            DtoUser user = res.GetResult<DtoUser>();
            UserAdded?.Invoke(user);
            return user;
        }

        /// <summary>
        /// User of a session token that is still issued, otherwise null.
        /// </summary>
        public DtoUser FindUserByToken(string token)
        {
            // CheckTokenExists limits lookups to tokens the token manager still holds.
            if (string.IsNullOrEmpty(token) || !TokenManager.CheckTokenExists(token))
                return null;

            TokenClaims claims = TokenManager.ReadTokenClaims(token);
            UserAccountManager manager = ManagerFor(claims.Subject);
            // Prefers the user id claim and falls back to the subject name when there is no id or
            // no user with it.
            return (claims.UserId == null ? null : manager.FindUserById(claims.UserId)) ?? manager.FindUserByName(claims.Subject);
        }

        public DtoUser FindUserByName(string name) => ManagerFor(name).FindUserByName(name);

        /// <summary>
        /// Searched in order: platform manager, system manager, then the system provider's user
        /// list, comparing ids case-sensitively.
        /// </summary>
        public DtoUser FindUserById(string id)
            => PlatformAccounts.FindUserById(id) ?? SystemAccounts.FindUserById(id)
               ?? _cfg.GetServiceInstance<ISystemAccountProvider>().GetUsersInfo()?.FirstOrDefault(p => p.Id == id);

        /// <summary>
        /// Signs in with an updater token that the platform authenticator (when registered) accepts.
        /// </summary>
        public DtoStatus LoginUpdater(string updaterToken)
        {
            IPlatformAuthenticator authenticator = _cfg.GetServiceInstance<IPlatformAuthenticator>();
            if (authenticator != null && authenticator.ValidateToken(updaterToken, out string errors) == null)
                return DtoStatus.InvalidParameter($"Invalid updater token: {errors}");

            // Updater logins do not pass through CountAttempt, so their failures are not counted.
            return PlatformAccounts.LoginUpdater(updaterToken);
        }

        /// <summary>
        /// Locks the user out and ends the user's sessions.
        /// </summary>
        public void BanUser(DtoBanUserParams banParams)
        {
            // A zero or negative BanTime falls back to LockoutTime. The lockout is set before the
            // lookup, so even an unknown name gets an entry.
            LockOut(banParams.Username, banParams.BanTime > TimeSpan.Zero ? banParams.BanTime : LockoutTime);

            DtoUser user = FindUserByName(banParams.Username);
            if (user?.Uid == null)
                return;

            IUserSessionManager sessions = _cfg.GetServiceInstance<IUserSessionManager>();
            // Tokens are revoked session by session before the sessions are removed, because
            // removing them first would leave nothing to enumerate.
            foreach (UserSession session in sessions.FindUserSessions(user.Uid))
                TokenManager.RevokeAllTokensForSession(session.SessionUid);
            sessions.RemoveUserSessions(user.Uid);
        }

        #region IAccountLockoutService

        public TimeSpan LockoutTime => DefaultLockout.DefaultLockoutTimeSpan;

        public bool IsLockedOut(string username, out DateTimeOffset lockoutFinishTime)
        {
            // An expired Until counts as not locked, but the entry stays until a successful login
            // removes it.
            lockoutFinishTime = username != null && _lockouts.TryGetValue(username, out var lockout) ? lockout.Until : DateTimeOffset.MinValue;
            return lockoutFinishTime > DateTimeOffset.UtcNow;
        }

        public bool IncrementFailedLoginAttempts(string username, out DateTimeOffset lockoutFinishTime, out bool justLocked)
        {
            // The first failure creates (1, MinValue); later failures add one and keep Until. With
            // the default maximum of 5, the fifth failure locks the name.
            var lockout = _lockouts.AddOrUpdate(username, (1, DateTimeOffset.MinValue), (_, l) => (l.Failures + 1, l.Until));
            justLocked = lockout.Failures >= DefaultLockout.MaxFailedAccessAttempts;
            if (justLocked)
                LockOut(username, LockoutTime);

            // True when the name is locked now, whether by this failure or earlier.
            return IsLockedOut(username, out lockoutFinishTime);
        }

        public void ResetFailedLoginAttempts(string username) => _lockouts.TryRemove(username, out _);

        public void LockOut(string username, TimeSpan lockoutTime)
        {
            // Resets Failures to 0 and replaces any earlier end time with now plus lockoutTime.
            // After it expires, another 5 failures are needed to lock again.
            _lockouts[username] = (0, DateTimeOffset.UtcNow + lockoutTime);
            _logger.Warn($"User is locked out [Name:'{username}', Until:'{_lockouts[username].Until:u}']");
        }

        #endregion

        /// <summary>
        /// Refuses a locked out user, otherwise signs in through the user's account manager and counts a failure.
        /// </summary>
        private DtoStatus CountAttempt(string username, Func<UserAccountManager, DtoStatus> login)
        {
            // While locked, the manager is not called at all, so the password is not checked and
            // nothing is counted.
            if (IsLockedOut(username, out DateTimeOffset lockedUntil))
                return LockedOut(username, lockedUntil, false);

            DtoStatus res = login(ManagerFor(username));
            // A null name is never counted because a ConcurrentDictionary key cannot be null; its
            // result passes through unchanged.
            if (res.IsSuccess || username == null)
            {
                if (username != null)
                    ResetFailedLoginAttempts(username);
                return res;
            }

            // Returns the lockout status only when the limit was reached; otherwise the manager's
            // own failure status is returned.
            return IncrementFailedLoginAttempts(username, out lockedUntil, out bool justLocked)
                ? LockedOut(username, lockedUntil, justLocked)
                : res;
        }

        /// <summary>
        /// The message and the JustLocked result tell the caller whether this attempt caused the
        /// lockout or hit an existing one.
        /// </summary>
        private static DtoStatus LockedOut(string username, DateTimeOffset lockedUntil, bool justLocked)
            => DtoStatus.Error(EStatus.LoginTempLockedOut,
                    string.Format(justLocked ? Messages.Auth.AccountLocked : Messages.Auth.AccountAlreadyLocked, lockedUntil))
                .AddResult(DtoStatusParamNames.Username, username)
                .AddResult(DtoStatusParamNames.LockoutTime, lockedUntil)
                .AddResult(DtoStatusParamNames.JustLocked, justLocked);

        /// <summary>
        /// Checks passwords for <see cref="PlatformAccountManager"/>; the platform signs in with its own tokens, not with cookies.
        /// </summary>
        private sealed class PlatformSignInManager : SignInManager<DtoUser>
        {
            public PlatformSignInManager(UserManager<DtoUser> userManager, IHttpContextAccessor contextAccessor,
                IUserClaimsPrincipalFactory<DtoUser> claimsFactory, IOptions<IdentityOptions> optionsAccessor,
                ILogger<SignInManager<DtoUser>> logger, IAuthenticationSchemeProvider schemes, IUserConfirmation<DtoUser> confirmation)
                : base(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes, confirmation)
            {
            }

            /// <summary>
            /// The base class's sign-in methods end here, so doing nothing keeps their password
            /// checks while issuing no cookie and needing no HTTP context.
            /// </summary>
            public override Task SignInWithClaimsAsync(DtoUser user, AuthenticationProperties authenticationProperties, IEnumerable<Claim> additionalClaims)
                => Task.CompletedTask;
        }
    }
}
