/*
 * Issues signed JWTs of four kinds: session access tokens, refresh tokens, certificate-signed
 * login tokens and flow tokens. It also parses claims back out of a token. Access and refresh
 * tokens are signed with the first authentication certificate's RSA private key and the configured
 * algorithm. Flow tokens use the symmetric FlowTokenKey with HMAC-SHA256, and login tokens use a
 * caller-given certificate. ValidateParameters fills missing settings with defaults at
 * construction. Every token gets the configured issuer and audience, and a notBefore equal to its
 * creation time.
 */
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DraroVia.Common.Authentication.Token
{
    public class JwtTokenGenerator : ITokenGenerator
    {
        /// <summary>
        /// Used when the parameters name no algorithm, and always for login tokens.
        /// </summary>
        private const string DefaultSecurityAlgorithm = SecurityAlgorithms.RsaSha512;

        private const string DefaultFlowTokenSecurityAlgorithm = SecurityAlgorithms.HmacSha256;

        /// <summary>
        /// Replaces a LifetimeMinutes of exactly zero in the parameters.
        /// </summary>
        private const double DefaultLifetimeMinutes = 5.0;

        private const double DefaultFlowTokenLifetimeMinutes = 2.0;

        private static readonly TimeSpan DefaultRefreshTokenLifetime = TimeSpan.FromDays(7);

        private static readonly TimeSpan DefaultRefreshTokenLongLifetime = TimeSpan.FromDays(30);

        private const string DefaultIssuerName = "issuer";

        private const string DefaultAudienceName = "audience";

        private const string UserIdClaim = "user_id";

        /// <summary>
        /// Generated HMAC secrets are 64 bytes, which is 512 bits.
        /// </summary>
        private const int DefaultSecretKeySizeBytes = 64;
        
        private const string RoleClaim = "role";

        private readonly ISecurityProvider _securityProvider;
        private readonly SecurityKey _signingKey;

        private TokenGeneratorParameters _params;
        
        private Identity.IUserRoleService _userRoleService;

        private static readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public JwtTokenGenerator(TokenGeneratorParameters generatorParams, ISecurityProvider securityProvider, 
            Identity.IUserRoleService userRoleService)
        {
            // ValidateParameters modifies the given object in place, so the caller's instance also
            // ends up holding the defaults and generated keys.
            _params = ValidateParameters(generatorParams);
            _securityProvider = securityProvider;

            X509Certificate2[] authCertificates = securityProvider.GetAuthCertificates();
            // Construction fails with ArgumentException when the provider returns null or an empty
            // array, because a signing key is required.
            if (authCertificates == null || authCertificates.Length == 0)
            {
                throw new ArgumentException("Security provider failed to provide any authentication certificates!");
            }

            // Only the first certificate's private key signs access and refresh tokens.
            _signingKey = new RsaSecurityKey(authCertificates[0].GetRSAPrivateKey());
            _userRoleService = userRoleService;
        }

        #region Parameters
        private string Algorithm => _params.SecurityAlg;

        private string FlowTokenAlgorithm => DefaultFlowTokenSecurityAlgorithm;

        //user session lifetime in minutes
        private double LifetimeMinutes => _params.LifetimeMinutes;

        private double FlowTokenLifetimeMinutes => _params.FlowTokenLifetimeMinutes;

        //refresh token lifetime in minutes
        private double RefreshTokenLifetimeMinutes => _params.RefreshTokenLifetime.TotalMinutes;

        //long refresh token lifetime in minutes
        private double RefreshTokenLongLifetimeMinutes => _params.RefreshTokenLongLifetime.TotalMinutes;

        public SecurityKey SignInKey => _signingKey;

        public SecurityKey FlowTokenKey => _params.FlowTokenKey;

        public string Issuer => _params.Issuer ?? DefaultIssuerName;

        public string Audience => _params.Audience ?? DefaultAudienceName;
        #endregion

        public string GenerateToken(string sessionUid, string userUid, string username, double lifetimeInMinutes,
            bool skipRole = false)
        {
            // The session id goes under "sid" and the user id under user_id. ReadClaimsFromToken
            // looks up these exact names to recover them.
            var claims = new List<Claim>()
            {
                new ("sid", sessionUid),
                new (UserIdClaim, userUid),
                new (JwtRegisteredClaimNames.Sub, username)
            };

            // No role lookup happens when no role service was given or skipRole is true. A null or
            // empty role adds no claim.
            if (_userRoleService != null && !skipRole)
            {
                string role = _userRoleService.GetUserRole(username);
                if (!string.IsNullOrEmpty(role))
                {
                    claims.Add(new Claim(RoleClaim, role));
                }
            }
            
            return new JwtSecurityTokenHandler().WriteToken(GenerateJwtTokenInternal(claims.ToArray(), lifetimeInMinutes, SignInKey, Algorithm));
        }

        public string GenerateToken(string sessionUid, string userUid, string username, bool skipRole = false)
        {
            return GenerateToken(sessionUid, userUid, username, LifetimeMinutes, skipRole);
        }

        public string GenerateLoginToken(X509Certificate2 certificate, string subClaimValue)
        {
            var claims = new[]
            {
                new Claim(JwtRegisteredClaimNames.Sub, subClaimValue)
            };

            var signinCredentials = new SigningCredentials(new RsaSecurityKey(certificate.GetRSAPrivateKey()),
                DefaultSecurityAlgorithm);

            var jwt = new JwtSecurityToken(issuer: Issuer, audience: Audience, claims: claims,
                notBefore: DateTime.UtcNow, expires: DateTime.UtcNow.AddMinutes(LifetimeMinutes),
                signingCredentials: signinCredentials);

            return new JwtSecurityTokenHandler().WriteToken(jwt);
        }

        public string GenerateFlowToken(string userId, string username)
        {
            var claims = new[]
            {
                new Claim(UserIdClaim, userId),
                new Claim(JwtRegisteredClaimNames.Sub, username)
            };

            return new JwtSecurityTokenHandler().WriteToken(GenerateJwtTokenInternal(claims, FlowTokenLifetimeMinutes, FlowTokenKey, FlowTokenAlgorithm));
        }

        public TokenClaims ReadClaimsFromToken(string jwtToken)
        {
            // ReadJwtToken only parses the token. The claims come back without any check of
            // signature or expiry, so callers must validate the token separately.
            var decodedToken = new JwtSecurityTokenHandler().ReadJwtToken(jwtToken);

            // The lifetime comes from the token's own window. A token valid from 10:00:00 to
            // 10:05:00 gives 5.0, which TokenManager.RenewToken reuses.
            double lifeTimeInMinutes = (decodedToken.ValidTo - decodedToken.ValidFrom).TotalMinutes;

            return new TokenClaims
            {
                SessionId = decodedToken.Claims.FirstOrDefault(p => p.Type == "sid")?.Value,
                UserId = decodedToken.Claims.FirstOrDefault(p => p.Type == UserIdClaim)?.Value,
                LifeTimeInMinutes = lifeTimeInMinutes,
                ValidTo = decodedToken.ValidTo,
                Subject = decodedToken.Claims.FirstOrDefault(p => p.Type == JwtRegisteredClaimNames.Sub)?.Value
            };
        }

        public string GenerateRefreshToken(string username, string sessionId, bool longTime = false)
        {
            var claims = new[]
            {
                new Claim(JwtRegisteredClaimNames.Sub, username), new Claim("sid", sessionId)
            };

            return new JwtSecurityTokenHandler().WriteToken(GenerateJwtTokenInternal(claims,
                longTime ? RefreshTokenLongLifetimeMinutes : RefreshTokenLifetimeMinutes,
                _signingKey,
                Algorithm));
        }

        private JwtSecurityToken GenerateJwtTokenInternal(Claim[] claims, double jwtLifetimeMinutes, SecurityKey securityKey, string algorithm)
        {
            // notBefore and expires both read UtcNow at creation, so the lifetime counts from the
            // moment the token is built.
            return new JwtSecurityToken(issuer: Issuer,
                audience: Audience,
                claims: claims,
                notBefore: DateTime.UtcNow,
                expires: DateTime.UtcNow.AddMinutes(jwtLifetimeMinutes),
                signingCredentials: new SigningCredentials(securityKey, algorithm)
            );
        }

        private static TokenGeneratorParameters ValidateParameters(TokenGeneratorParameters tokenParams)
        {
            // A null set is returned as null with no defaults applied.
            if (tokenParams == null)
                return null;

            if (string.IsNullOrEmpty(tokenParams.Issuer))
            {
                tokenParams.Issuer = DefaultIssuerName;
            }

            if (string.IsNullOrEmpty(tokenParams.Audience))
            {
                tokenParams.Audience = DefaultAudienceName;
            }

            // Only an exact zero is replaced, so a negative value is kept as given.
            if (tokenParams.LifetimeMinutes == 0)
            {
                tokenParams.LifetimeMinutes = DefaultLifetimeMinutes;
            }

            if (tokenParams.FlowTokenLifetimeMinutes == 0)
            {
                tokenParams.FlowTokenLifetimeMinutes = DefaultFlowTokenLifetimeMinutes;
            }

            if (tokenParams.RefreshTokenLifetime.TotalMinutes == 0)
            {
                tokenParams.RefreshTokenLifetime = DefaultRefreshTokenLifetime;
            }

            if (tokenParams.RefreshTokenLongLifetime.TotalMinutes == 0)
            {
                tokenParams.RefreshTokenLongLifetime = DefaultRefreshTokenLongLifetime;
            }

            // An explicit SignKey takes precedence. Otherwise a key is built from SecretKey, and
            // 64 random bytes are generated first when SecretKey is null or empty.
            if (tokenParams.SignKey == null)
            {
                if (tokenParams.SecretKey == null || tokenParams.SecretKey.Length == 0)
                {
                    tokenParams.SecretKey = CreateSecretKey(DefaultSecretKeySizeBytes);
                }

                tokenParams.SignKey = new SymmetricSecurityKey(tokenParams.SecretKey);
            }

            // The flow key follows the same rule. A randomly generated flow secret exists only in
            // this parameter object, so flow tokens signed with it verify only against this
            // FlowTokenKey.
            if (tokenParams.FlowTokenKey == null)
            {
                if (tokenParams.FlowTokenSecretKey == null || tokenParams.FlowTokenSecretKey.Length == 0)
                {
                    tokenParams.FlowTokenSecretKey = CreateSecretKey(DefaultSecretKeySizeBytes);
                }

                tokenParams.FlowTokenKey = new SymmetricSecurityKey(tokenParams.FlowTokenSecretKey);
            }

            if (string.IsNullOrEmpty(tokenParams.SecurityAlg))
            {
                tokenParams.SecurityAlg = DefaultSecurityAlgorithm;
            }

            return tokenParams;
        }

        /// <summary>
        /// Each call generates fresh random secrets, so two parameter sets made by this method
        /// never share keys.
        /// </summary>
        public static TokenGeneratorParameters CreateDefaultParameters()
        {
            var tokenGenerationParams = new TokenGeneratorParameters()
            {
                Audience = DefaultAudienceName,
                Issuer = DefaultIssuerName,
                LifetimeMinutes = DefaultLifetimeMinutes,
                FlowTokenLifetimeMinutes = DefaultFlowTokenLifetimeMinutes,
                RefreshTokenLifetime = DefaultRefreshTokenLifetime,
                RefreshTokenLongLifetime = DefaultRefreshTokenLongLifetime,
                SecretKey = CreateSecretKey(DefaultSecretKeySizeBytes),
                FlowTokenSecretKey = CreateSecretKey(DefaultSecretKeySizeBytes),
                SecurityAlg = DefaultSecurityAlgorithm
            };
            tokenGenerationParams.SignKey = new SymmetricSecurityKey(tokenGenerationParams.SecretKey);
            tokenGenerationParams.FlowTokenKey = new SymmetricSecurityKey(tokenGenerationParams.FlowTokenSecretKey);

            return tokenGenerationParams;
        }

        private static byte[] CreateSecretKey(int byteSize)
        {
            byte[] randBytes = new byte[byteSize];
            
            using RandomNumberGenerator randGen = RandomNumberGenerator.Create();
            // GetNonZeroBytes excludes zero, so each byte takes one of 255 values rather than 256.
            randGen.GetNonZeroBytes(randBytes);

            return randBytes;
        }

    }
}
