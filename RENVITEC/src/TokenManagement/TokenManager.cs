/*
 * Turns the application's token fields into JWT claims and back, and joins that with a token
 * generator that signs and reads tokens and a validator whose checks plug into token validation.
 * CreateToken builds the claims with ClaimsManager and hands them, with the lifetime, to the
 * generator; ReadTokenClaims runs the reverse path.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using TokenManagement.JwtTokenProvider;

namespace TokenManagement
{
    /// <summary>
    /// Key, issuer and audience the tokens are signed and checked with.
    /// </summary>
    public interface ITokenSignature
    {
        SecurityKey SignInKey { get; }
        string Issuer { get; }
        string Audience { get; }
        /// <summary>
        /// A function that returns the keys to check signatures with, so a check can use more keys
        /// than the one SignInKey signs with.
        /// </summary>
        Func<IEnumerable<SecurityKey>> SigningKeyResolver { get; }
    }

    public interface ITokenGenerator : ITokenSignature
    {
        /// <summary>
        /// The lifetime travels here as its own argument; it is never one of the claims
        /// ClaimsManager builds.
        /// </summary>
        string GenerateToken(Claim[] claims, double lifetimeInMinutes);

        IEnumerable<Claim> ReadClaimsFromToken(string jwtToken);
    }

    public interface ITokenManager
    {
        ITokenSignature Signature { get; }

        JwtTokenProvider.ITokenValidator TokenValidator { get; }

        string CreateToken(TokenClaims claims);

        TokenClaims ReadTokenClaims(string token);
    }

    public class TokenGeneratorParameters
    {
        public string Issuer { get; set; }
        public string Audience { get; set; }
        public string SecurityAlg { get; set; }
        public SecurityKey SignInKey { get; set; }
        public Func<IEnumerable<SecurityKey>> SigningKeyResolver { get; set; }
    }

    public class TokenClaims
    {
        public string Username { get; set; }
        public string UserHost { get; set; }
        public string UserRole { get; set; }
        public string AuthenticationMethod { get; set; }
        /// <summary>
        /// Used only when a token is created; ReadClaims leaves it at 0.
        /// </summary>
        public double LifeTimeInMinutes { get; set; }
        public string SessionId { get; set; }
    }

    /// <summary>
    /// Converts <see cref="TokenClaims"/> to JWT claims and back.
    /// </summary>
    public class ClaimsManager
    {
        private const string HostClaim = "host";
        private const string RoleClaim = "role";

        public Claim[] CreateClaims(TokenClaims tokenClaims)
        {
            // The jti claim is a new Guid on every call, so two tokens made from identical
            // TokenClaims still differ.
            var claims = new List<Claim> { new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()) };
            // The standard sub, amr and sid names sit next to the custom "host" and "role" names;
            // ReadClaims looks each field up by the same name.
            Add(claims, JwtRegisteredClaimNames.Sub, tokenClaims.Username);
            Add(claims, HostClaim, tokenClaims.UserHost);
            Add(claims, RoleClaim, tokenClaims.UserRole);
            Add(claims, JwtRegisteredClaimNames.Amr, tokenClaims.AuthenticationMethod);
            Add(claims, JwtRegisteredClaimNames.Sid, tokenClaims.SessionId);
            return claims.ToArray();
        }

        public TokenClaims ReadClaims(IEnumerable<Claim> claims)
        {
            // Claims are grouped by type and the first value of each type wins, so a repeated type
            // cannot raise a duplicate-key error.
            var values = claims.GroupBy(p => p.Type).ToDictionary(p => p.Key, p => p.First().Value);
            // A missing claim reads back as null: a UserHost of "" is never written, so it comes
            // back as null, not "".
            return new TokenClaims
            {
                Username = values.GetValueOrDefault(JwtRegisteredClaimNames.Sub),
                UserHost = values.GetValueOrDefault(HostClaim),
                UserRole = values.GetValueOrDefault(RoleClaim),
                AuthenticationMethod = values.GetValueOrDefault(JwtRegisteredClaimNames.Amr),
                SessionId = values.GetValueOrDefault(JwtRegisteredClaimNames.Sid)
            };
        }

        private static void Add(List<Claim> claims, string type, string value)
        {
            // Null or empty values are left out, which is why ReadClaims has to allow for missing
            // types.
            if (!string.IsNullOrEmpty(value))
            {
                claims.Add(new Claim(type, value));
            }
        }
    }

    public class TokenManager : ITokenManager
    {
        private readonly ITokenGenerator _tokenGenerator;
        private readonly ClaimsManager _claimsManager;

        public TokenManager(ITokenGenerator tokenGenerator, ClaimsManager claimsManager, JwtTokenProvider.ITokenValidator tokenValidator)
        {
            _tokenGenerator = tokenGenerator;
            _claimsManager = claimsManager;
            TokenValidator = tokenValidator;
        }

        /// <summary>
        /// The generator also implements ITokenSignature, so it is returned as it is.
        /// </summary>
        public ITokenSignature Signature => _tokenGenerator;

        public JwtTokenProvider.ITokenValidator TokenValidator { get; }

        public string CreateToken(TokenClaims claims)
        {
            // Example: Username "u" and SessionId "s" with every other field empty give jti, sub =
            // "u" and sid = "s", signed for LifeTimeInMinutes.
            return _tokenGenerator.GenerateToken(_claimsManager.CreateClaims(claims), claims.LifeTimeInMinutes);
        }

        public TokenClaims ReadTokenClaims(string token)
        {
            // The generator's claims go through ClaimsManager, so the result has only the five
            // named fields set.
            return _claimsManager.ReadClaims(_tokenGenerator.ReadClaimsFromToken(token));
        }
    }
}

namespace TokenManagement.JwtTokenProvider
{
    /// <summary>
    /// The two signatures match the LifetimeValidator and TokenReplayValidator delegates of
    /// TokenValidationParameters, so these methods can be plugged in there.
    /// </summary>
    public interface ITokenValidator
    {
        bool ValidateTokenLifeTime(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters);

        bool ValidateTokenReplay(DateTime? expirationTime, string securityToken, TokenValidationParameters validationParameters);
    }
}
