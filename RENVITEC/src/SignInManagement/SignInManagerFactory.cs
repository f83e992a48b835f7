/*
 * Builds all sign-in components once and hands the same instances to each SignInManager it
 * creates. Sessions and refresh tokens share one EF storage built from the connection string; the
 * shorter constructor passes an empty string. Access and refresh tokens are signed with separate
 * random keys generated at construction, so tokens from one factory instance do not validate in
 * another, and none survive a restart. The cleaner takes its interval from configuration and is
 * started by the SignInManager constructor.
 */
using System.Security.Cryptography;


using Authentication;

using Microsoft.IdentityModel.Tokens;

using SignInManagement.AuthStorage;
using SignInManagement.RefreshToken;
using SignInManagement.Session;

using DraroVia.Common.Data.Model.Mapper;
using DraroVia.Common.Log;
using LanroLia.Common.SignInManagement;
using LanroLia.Core.Common.Authorization;


using RefreshTokenManagement;

using AccountProvider;

using TokenManagement;


using TokenManagement.JwtTokenProvider;

using AutoMapper;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Configuration;

namespace SignInManagement
{
    public class SignInManagerFactory
    {
        private IAuthenticate _authenticator;
        private SessionsManager _sessionsManager;

        private ITokenManager _accessTokenManager;
        private IRefreshTokenManager _refreshTokenManager;
        private IAuthorization _authorizator;
        private IHostDataProvider _hostDataProvider;
        private AuthEntitiesCleaner _authEntitiesCleaner;

        public SignInManagerFactory(IAuthenticate authenticator, IAuthorization authorizator, IHostDataProvider hostDataProvider, IConfigurationRoot config) : this(authenticator, authorizator, hostDataProvider, string.Empty, config)
        {
        }

        public SignInManagerFactory(IAuthenticate authenticator, IAuthorization authorizator, IHostDataProvider hostDataProvider, string authDbConnectionString, IConfigurationRoot config)
        {
            _authenticator = authenticator;

            var authStorage = new AuthStorageEf(authDbConnectionString);
            // AllowNullCollections keeps null source collections null when mapping, instead of
            // turning them into empty ones.
            var mapper = new ComponentsModelMapper().BindAutoMappers(new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new AuthMapperProfile());
                cfg.AllowNullCollections = true;
            }));
            // One sessions repository feeds both the sessions manager and the sessions cleaner.
            // Likewise, one refresh token repository feeds both the refresh token manager and its
            // cleaner.
            var sessionsRepository = new SessionsRepository(authStorage, mapper);

            _sessionsManager = new SessionsManager(sessionsRepository);
            _authorizator = authorizator;
            _hostDataProvider = hostDataProvider;
            _accessTokenManager = CreateAccessTokenManager();

            var refreshTokenRepository = new RefreshTokenRepository(authStorage);
            _refreshTokenManager = CreateRefreshTokenManager(refreshTokenRepository);

            _authEntitiesCleaner = CreateAuthEntitiesCleaner(sessionsRepository, refreshTokenRepository, config);
        }

        /// <summary>
        /// Each call returns a new manager over the same shared instances. Every manager
        /// constructor also runs a blocking cleaning and calls StartAutoCleaner on the one shared
        /// cleaner.
        /// </summary>
        public ISignInManager Create()
        {
            return new SignInManager(_authenticator,
                                     _sessionsManager,
                                     _accessTokenManager,
                                     _authorizator,
                                     _hostDataProvider,
                                     _refreshTokenManager,
                                     _authEntitiesCleaner);
        }

        private ITokenManager CreateAccessTokenManager()
        {
            // 32 bytes gives a 256-bit key for HMAC-SHA256.
            var secretKey = GenerateSecretKey(32);
            var factory = new TokenManagerFactory(CreateTokenParameters(secretKey));
            return factory.Create();
        }

        private IRefreshTokenManager CreateRefreshTokenManager(RefreshTokenRepository refreshTokenRepository)
        {
            // The refresh key is separate from the access token key, so a token signed by one
            // manager does not verify under the other manager's key.
            var secretKey = GenerateSecretKey(32);

            var tokenManager = new TokenManagerFactory(CreateTokenParameters(secretKey)).Create();
            return new RefreshTokenManagement.RefreshTokenManager(tokenManager, refreshTokenRepository);
        }

        private byte[] GenerateSecretKey(int keyLength)
        {
            var secretKey = new byte[keyLength];

            using var rngCspProvider = RandomNumberGenerator.Create();

            // GetNonZeroBytes fills every byte with a cryptographically random nonzero value.
            rngCspProvider.GetNonZeroBytes(secretKey);

            return secretKey;
        }

        private AuthEntitiesCleaner CreateAuthEntitiesCleaner(
            ISessionsRepository sessionsRepository,
            RefreshTokenManagement.IRefreshTokenRepository refreshTokenRepository,
            IConfigurationRoot config)
        {
            var sessionCleaner = new SessionsCleaner(sessionsRepository);
            var refreshTokensCleaner = new RefreshTokensCleaner(refreshTokenRepository);
            var configProvider = new AuthCleaningConfigProvider(config);
            var cleanInterval = configProvider.CleanUnusedSessionsInterval;
            return new AuthEntitiesCleaner(sessionCleaner, refreshTokensCleaner, cleanInterval);
        }

        /// <summary>
        /// Both managers use the same fixed issuer and audience; only the key tells them apart.
        /// </summary>
        private static TokenGeneratorParameters CreateTokenParameters(byte[] secretKey)
        {
            var key = new SymmetricSecurityKey(secretKey);
            var tokenParameters = new TokenGeneratorParameters()
            {
                Audience = "audience",
                Issuer = "issuer",
                SecurityAlg = SecurityAlgorithms.HmacSha256,
                SignInKey = key
            };

            return tokenParameters;
        }
    }

}
