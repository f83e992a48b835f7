/*
 * Builds signed JWTs from claims and parses JWT strings back into tokens and claims. GenerateToken
 * pairs the configured key and algorithm into signing credentials. GenerateJwtTokenInternal then
 * stamps the issuer, the audience and a validity window that starts now. The handler serializes
 * the result to the compact string form. The reading path only parses the string and checks no
 * signature or lifetime.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using NLog;
using DraroVia.Common.Log;

namespace TokenManagement.JwtTokenProvider
{
    /// <summary>
    /// JWT token provider
    /// </summary>
    public class JwtTokenProvider : ITokenGenerator
    {
        #region JwtTokenFactorySettings

        private TokenGeneratorParameters _params;
        private string Algorithm => _params.SecurityAlg;

        #endregion
        #region TokenSignature
        public SecurityKey SignInKey =>_params.SignInKey;
        public string Issuer => _params.Issuer;
        public string Audience => _params.Audience;
        public Func<IEnumerable<SecurityKey>> SigningKeyResolver => _params.SigningKeyResolver;

        #endregion



        #region Constructors

        public JwtTokenProvider(TokenGeneratorParameters generatorParams)
        {
            // Nothing is checked here; the parameters are read only when a token is built or one
            // of the properties is accessed.
            _params = generatorParams;
        }

        #endregion

        #region Interface implementation

        public string GenerateToken(Claim[] claims, double lifetimeInMinutes)
        {
            var signingCredentials = new SigningCredentials(SignInKey, Algorithm);

            var token = GenerateJwtTokenInternal(claims, lifetimeInMinutes, signingCredentials);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public IEnumerable<System.Security.Claims.Claim> ReadClaimsFromToken(string jwtToken)
        {
            var token = ReadToken(jwtToken);
            return token.Claims;
        }

        public JwtSecurityToken ReadToken(string jwtToken)
        {
            // ReadJwtToken only decodes the compact form, and a malformed string makes it throw
            // rather than return null.
            return new JwtSecurityTokenHandler().ReadJwtToken(jwtToken);
        }
        #endregion

        #region Internal methods

        private JwtSecurityToken GenerateJwtTokenInternal(Claim[] claims, double jwtLifetimeMinutes,
            SigningCredentials signingCredentials)
        {
            // The window is relative to the current UTC time, so a 30-minute lifetime issued at
            // 10:00 gives nbf 10:00 and exp 10:30.
            var jwt = new JwtSecurityToken(
                issuer: Issuer,
                audience: Audience,
                claims: claims,
                notBefore: DateTime.UtcNow,
                expires: DateTime.UtcNow.AddMinutes(jwtLifetimeMinutes),
                signingCredentials: signingCredentials
            );

            return jwt;
        }


        private static readonly ILogger _logger = PlatformLogManager.GetDefaultLogger();

        #endregion

    }
}
