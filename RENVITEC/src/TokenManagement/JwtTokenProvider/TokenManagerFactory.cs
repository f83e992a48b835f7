/*
 * Creates a JwtTokenProvider, a ClaimsManager and a JwtTokenValidator once per factory and passes
 * the same three instances to every TokenManager that Create returns. The parameterless
 * constructor supplies the fixed issuer and audience names, HMAC-SHA256 and a freshly generated
 * random key.
 */
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography;

namespace TokenManagement.JwtTokenProvider
{
    public class TokenManagerFactory
    {
        public const string DefaultSecurityAlgorithm = SecurityAlgorithms.HmacSha256;
        public const string DefaultIssuerName = "issuer";
        public const string DefaultAudienceName = "audience";
        private readonly ClaimsManager _claimsManager;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly ITokenValidator _tokenValidator;

        public TokenManagerFactory(TokenGeneratorParameters generatorParameters)
        {
            _tokenGenerator = new JwtTokenProvider(generatorParameters);
            _claimsManager = new ClaimsManager();
            _tokenValidator = new JwtTokenValidator();
        }
        /// <summary>
        /// Each factory built this way gets its own key, so tokens it signs share no key with
        /// another default factory.
        /// </summary>
        public TokenManagerFactory() : this(CreateDefaultParameters())
        {
            
        }

        public ITokenManager Create()
        {
            return new TokenManager(_tokenGenerator, _claimsManager, _tokenValidator);
        }

        private static TokenGeneratorParameters CreateDefaultParameters()
        {
            var key = new SymmetricSecurityKey(GenerateSecretKey(32));

            return new TokenGeneratorParameters
            {
                Audience = DefaultAudienceName,
                Issuer = DefaultIssuerName,
                SecurityAlg = DefaultSecurityAlgorithm,
                SignInKey = key,
            };
        }

        private static byte[] GenerateSecretKey(int keyLength)
        {
            byte[] secretKey = new byte[keyLength];
            using (var generator = RandomNumberGenerator.Create())
            {
                // The 32 bytes give a 256-bit key, and GetNonZeroBytes keeps zero out of every
                // byte position.
                generator.GetNonZeroBytes(secretKey);
            }
            return secretKey;
        }
    }
}
