/*
 * Builds the token validation parameters for "Miverel" tokens once, in the constructor, and hands
 * lifetime and replay checks back to the token manager's own validator. The signing key is not
 * fixed: a resolver asks the token manager's signature for keys each time a token is validated.
 * The audience must match, while the issuer is set but not checked.
 */
using Microsoft.IdentityModel.Tokens;
using LanroLia.Common.SignInManagement;
using TokenManagement;

namespace SignInManagement;

public class CertificateBasedTokenValidator : ITokenValidator
{
    private const string AuthType = "Miverel";

    private ITokenManager _tokenManager;

    public TokenValidationParameters TokenValidationParameters { get; }

    public CertificateBasedTokenValidator(ITokenManager tokenManager)
    {
        _tokenManager = tokenManager;

        // _tokenManager is assigned first because the key resolver reads that field later, when a
        // token is validated.
        TokenValidationParameters = GetTokenValidationParameters(tokenManager);        
    }

    public bool ValidateTokenLifeTime(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters)
    {
        //Validate token life time.
        return _tokenManager.TokenValidator.ValidateTokenLifeTime(notBefore, expires, securityToken, validationParameters);
    }

    public bool ValidateTokenReplay(DateTime? expirationTime, string securityToken, TokenValidationParameters validationParameters)
    {
        //Validate token replay
        return _tokenManager.TokenValidator.ValidateTokenReplay(expirationTime, securityToken, validationParameters);
    }

    private TokenValidationParameters GetTokenValidationParameters(ITokenManager tokenManager)
    {
        // With TryAllIssuerSigningKeys every key returned by the resolver is tried, not only one
        // matching the token's key id. The lifetime and replay delegates point at this class's
        // methods, which forward to the token manager. The 120-second ClockSkew is carried in
        // these parameters, which are passed to those delegates.
        TokenValidationParameters tokenValidationParameters = new TokenValidationParameters
        {
            IssuerSigningKeyResolverUsingConfiguration = (token, securityToken, kid, parameters, configuration) => 
            { 
                //Validate Issuer Signing Key.
                return _tokenManager.Signature.SigningKeyResolver.Invoke();
            },

            TryAllIssuerSigningKeys = true,
            ValidateIssuerSigningKey = true,

            ValidateIssuer = false,
            ValidIssuer = tokenManager.Signature.Issuer,

            ValidateAudience = true,
            ValidAudience = tokenManager.Signature.Audience,

            ValidateLifetime = true,
            ClockSkew = TimeSpan.FromSeconds(120f),
            RequireExpirationTime = true,

            TokenReplayValidator = ValidateTokenReplay,
            LifetimeValidator = ValidateTokenLifeTime,

            ValidateTokenReplay = true,
            AuthenticationType = AuthType
        };

        return tokenValidationParameters;
    }
}
