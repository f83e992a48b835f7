/*
 * Issues and checks bearer tokens for the platform. The constructor registers factories for the
 * user and role stores, token generator, token manager, session manager and token validator in the
 * shared configuration, and the other members resolve these from the configuration when they are
 * used instead of keeping them in fields. GetTokenValidationParameters takes issuer and audience
 * from the token manager's generator, turns the auth certificates into RSA signing keys and plugs
 * in this class's lifetime and replay callbacks. GetLoginToken signs with the first certificate,
 * so it throws if the security provider yields none.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using DraroVia.Common.Authentication;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.Identity;
using DraroVia.Common.Authentication.Identity.Stores;
using DraroVia.Common.Authentication.SessionManagement;
using DraroVia.Common.Authentication.Token;
using DraroVia.Common.Configuration;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;
using NLog;

namespace DraroVia.Core.Services
{
    /// <summary>
    /// Platform token service: tokens are signed with the first auth certificate of the security provider and accepted
    /// when signed by any of its auth certificates, not expired and, for session tokens, still issued by the token manager.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();
        private readonly IPlatformConfiguration _cfg;

        public AuthenticationService(IPlatformConfiguration cfg)
        {
            _cfg = cfg;
            // Registration runs here so that the properties below find the token services on first
            // use.
            RegisterTokenServices(cfg);
        }

        /// <summary>
        /// Registers the token and session services the account managers take from the configuration
        /// (services registered before are kept).
        /// </summary>
        internal static void RegisterTokenServices(IPlatformConfiguration cfg)
        {
            cfg.RegisterService<IPlatformUserStore>(c => new UserRuntimeStore());
            cfg.RegisterService<IRoleStore<DtoUserRole>>(c => new RoleRuntimeStore());
            cfg.RegisterService<TokenGeneratorParameters>(c => JwtTokenGenerator.CreateDefaultParameters());
            // The security provider and user role service are resolved from the configuration when
            // the generator is created; neither is registered by this method.
            cfg.RegisterService<ITokenGenerator>(c => new JwtTokenGenerator(c.GetServiceInstance<TokenGeneratorParameters>(),
                c.GetServiceInstance<ISecurityProvider>(), c.GetServiceInstance<IUserRoleService>()));
            cfg.RegisterService<ITokenManager>(c => new TokenManager(c.GetServiceInstance<ITokenGenerator>()));
            cfg.RegisterService<IUserSessionManager>(c => new UserSessionManager());
            cfg.RegisterService<ITokenValidator>(c => new JwtTokenValidator().Initialize(c));
        }

        private ITokenManager TokenManager => _cfg.GetServiceInstance<ITokenManager>();

        private ITokenValidator TokenValidator => _cfg.GetServiceInstance<ITokenValidator>();

        /// <summary>
        /// Falls back to an empty array when the provider resolves to null or returns null. An
        /// empty array leaves the validation parameters without signing keys and makes
        /// GetLoginToken throw.
        /// </summary>
        private X509Certificate2[] AuthCertificates => _cfg.GetServiceInstance<ISecurityProvider>()?.GetAuthCertificates() ?? new X509Certificate2[0];

        public IUserStore<DtoUser> GetUserStore() => _cfg.GetServiceInstance<IPlatformUserStore>();

        public IRoleStore<DtoUserRole> GetRoleStore() => _cfg.GetServiceInstance<IRoleStore<DtoUserRole>>();

        /// <summary>
        /// Set as LifetimeValidator in GetTokenValidationParameters, which makes the token handler
        /// use this callback instead of its built-in lifetime check.
        /// </summary>
        public bool TokenLifeTimeValidator(DateTime? notBefore, DateTime? expires, SecurityToken securityToken,
            TokenValidationParameters validationParameters)
            => TokenValidator.ValidateTokenLifeTime(notBefore, expires, securityToken, validationParameters);

        /// <summary>
        /// Session tokens (with a session id) must still be issued; login tokens carry no session.
        /// </summary>
        public bool TokenReplayValidator(DateTime? expirationTime, string securityToken,
            TokenValidationParameters validationParameters)
            => TokenManager.ReadTokenClaims(securityToken).SessionId == null
               || TokenValidator.ValidateTokenReplay(expirationTime, securityToken, validationParameters);

        public TokenValidationParameters GetTokenValidationParameters()
        {
            ITokenGenerator generator = TokenManager.TokenGenerator;
            // One public key per certificate: with two certificates, a token signed by the second
            // still validates even though new login tokens are signed with the first.
            SecurityKey[] keys = AuthCertificates.Select(c => (SecurityKey)new RsaSecurityKey(c.GetRSAPublicKey())).ToArray();
            _logger.Debug($"Token validation parameters created [AuthCertificates: {keys.Length}]");

            // Because LifetimeValidator replaces the built-in check, how the zero ClockSkew is
            // applied is up to the registered validator. RequireExpirationTime still rejects
            // tokens without an expiry.
            return new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKeys = keys,
                ValidateIssuer = true,
                ValidIssuer = generator.Issuer,
                ValidateAudience = true,
                ValidAudience = generator.Audience,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero,
                RequireExpirationTime = true,
                LifetimeValidator = TokenLifeTimeValidator,
                ValidateTokenReplay = true,
                TokenReplayValidator = TokenReplayValidator,
                AuthenticationType = "Bearer"
            };
        }

        public TokenGeneratorParameters GetTokenGenerationParameters() => _cfg.GetServiceInstance<TokenGeneratorParameters>();

        public string GetLoginToken(string subjectName)
        {
            // The order of the provider's certificates decides which certificate signs.
            X509Certificate2 certificate = AuthCertificates.FirstOrDefault()
                ?? throw new InvalidOperationException("Security provider failed to provide any authentication certificates!");
            return TokenManager.CreateToken(certificate, subjectName);
        }

        public string GenerateRefreshToken(string username, string sessionId, bool autologin)
            => TokenManager.TokenGenerator.GenerateRefreshToken(username, sessionId, autologin);
    }
}
