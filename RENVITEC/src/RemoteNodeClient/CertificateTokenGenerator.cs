using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;
using TokenManagement;
using TokenManagement.JwtTokenProvider;

namespace RemoteNodeClient
{
    /// <summary>
    /// Token for the calls to a partner node: a JWT of user <see cref="Username"/> on host <see cref="Ip"/>, signed with the private key
    /// of an authentication certificate the partner trusts (the partner checks it with its certificate-based sign-in, method "Miverel").
    /// </summary>
    public class CertificateTokenGenerator : ITokenGenerator
    {
        private const string AuthenticationMethod = "Miverel";
        /// <summary>
        /// Each token is valid for 30 minutes from its creation. Nothing here renews it, so callers
        /// must call RefreshToken before that time runs out.
        /// </summary>
        private const double LifetimeMinutes = 30;
        private readonly ITokenManager _tokenManager;

        public CertificateTokenGenerator(X509Certificate2 authCertificate, string username, string ip)
        {
            Username = username;
            Ip = ip;
            // The certificate must hold an RSA private key, since it signs every token with RS512.
            _tokenManager = new TokenManagerFactory(new TokenGeneratorParameters
            {
                Issuer = TokenManagerFactory.DefaultIssuerName,
                Audience = TokenManagerFactory.DefaultAudienceName,
                SecurityAlg = SecurityAlgorithms.RsaSha512,
                SignInKey = new RsaSecurityKey(authCertificate.GetRSAPrivateKey())
            }).Create();
            // Issues the first token here, so Token is set as soon as the constructor returns.
            RefreshToken();
        }

        public string Token { get; private set; }

        public string Username { get; }

        public string Ip { get; }

        public void RefreshToken()
        {
            Token = _tokenManager.CreateToken(new TokenClaims { Username = Username, UserHost = Ip, AuthenticationMethod = AuthenticationMethod, LifeTimeInMinutes = LifetimeMinutes });
        }
    }
}
