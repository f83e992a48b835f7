/*
 * Authenticates a request by validating its JWT against each certificate the security provider
 * supplies, then looking up the token's subject as a user account. Certificates are tried in the
 * order they are returned, and the first one whose RSA public key verifies the signature, with an
 * unexpired lifetime, is the one used. That certificate's thumbprint is attached as a claim to the
 * successful context. Each failure returns a context carrying only an error message instead of
 * throwing. These failures are no matching certificate, an empty subject or an unknown user.
 * Exceptions from certificate retrieval and validation are logged and absorbed.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

using Authentication;
using AccountProvider;
using AccountProvider.Models;
using DraroVia.Common.Security;
using UserManagement.DTO;
using IAuthenticationData = Authentication.IAuthenticationData;

using Microsoft.IdentityModel.Tokens;

using NLog;

namespace TokenAuthentication;

public class TokenAuthenticator : IAuthenticate
{
    public TokenAuthenticator(IUserDataProvider accountProvider, ISecurityProvider securityProvider, ILogger logger)
    {
        _accountProvider = accountProvider;
        _securityProvider = securityProvider;
        _logger = logger;
    }

    /// <summary>
    /// Supplies the NLog logger for this class when the caller gives none.
    /// </summary>
    public TokenAuthenticator(IUserDataProvider accountProvider, ISecurityProvider securityProvider)
        : this(accountProvider, securityProvider, LogManager.GetCurrentClassLogger())
    {
    }

    public AuthenticationContext Authenticate(IAuthenticationData authenticationData)
    {
        string jwtToken = authenticationData.Token;
        (JwtSecurityToken? token, X509Certificate2? certificate) = ValidateToken(jwtToken);

        // ValidateToken returns both values or neither, so a null token also means no certificate
        // matched.
        if (token == null)
        {
            return CreateFailedAuthContext(
                "[not localized string] Token is not valid. Invalid certificate. Check the certificate that was used for signing.");
        }

        string? username = GetUsernameFromToken(token);
        if (string.IsNullOrEmpty(username))
        {
            return CreateFailedAuthContext("[not localized string]" +
                "The JWT token does not contain the username in the subject.");
        }

        // The certificate cannot be null here, because a non-null token is only ever paired with
        // the certificate that validated it.
        return GetUserBasedAuthContext(username, certificate!);
    }

    private AuthenticationContext GetUserBasedAuthContext(string username, X509Certificate2 certificate)
    {
        if (string.IsNullOrEmpty(username))
        {
            return CreateFailedAuthContext("[not localized string] Username cannot be empty.");
        }

        User? user = GetUser(username);

        // An unknown user yields a failed context rather than an exception.
        if (user == null)
        {
            return CreateFailedAuthContext($"[not localized string] User '{username}' was not found.");
        }

        return CreateSuccessfullyAuthContext(user, certificate);
    }

    private User? GetUser(string username)
    {
        return _accountProvider.GetUser(username, "linux");
    }

    private AuthenticationContext CreateSuccessfullyAuthContext(User user, X509Certificate2 certificate)
    {
        Claim[] claims = CreateClaims(certificate);

        // The user's own domain is passed alongside the user to build the context.
        return new AuthenticationContext(new UserContext(user, user.Domain), claims);
    }

    private AuthenticationContext CreateFailedAuthContext(string errorMessage)
    {
        return new AuthenticationContext(errorMessage);
    }

    private string? GetUsernameFromToken(JwtSecurityToken token)
    {
        // Subject reads the "sub" claim and is null when the token has none.
        return token.Subject;
    }

    /// <summary>
    /// Stops at the first certificate that validates, so with two valid signers the earlier one in
    /// the provider's list is reported. An empty list returns (null, null).
    /// </summary>
    private (JwtSecurityToken?, X509Certificate2?) ValidateToken(string jwtToken)
    {
        X509Certificate2[] authCertificates = GetAuthCertificates();

        foreach (X509Certificate2 authCertificate in authCertificates)
        {
            JwtSecurityToken? token = ValidateToken(jwtToken, authCertificate);

            if (token != null)
            {
                return (token, authCertificate);
            }
        }

        return (null, null);
    }

    private JwtSecurityToken? ValidateToken(string jwtToken, X509Certificate2 authCertificate)
    {
        var tokenHandler = new JwtSecurityTokenHandler();

        try
        {
            TokenValidationParameters validationParameters = CreateValidationParameters(authCertificate);

            tokenHandler.ValidateToken(jwtToken, validationParameters, out SecurityToken validatedToken);
            // If the validated token is not a JwtSecurityToken, the cast yields null and the
            // caller moves on to the next certificate.
            return validatedToken as JwtSecurityToken;
        }
        catch (Exception e)
        {
            // A bad signature, an expired or malformed token, or any other exception counts as a
            // non-match for this certificate. A warning is logged for every certificate that
            // fails.
            _logger.Warn($"Validation auth token error: {e.Message}");
            _logger.Debug($"Validation auth token error stack trace: {e.StackTrace}");

            return null;
        }
    }

    private TokenValidationParameters CreateValidationParameters(X509Certificate2 authCertificate)
    {
        var rsaKey = new RsaSecurityKey(authCertificate.GetRSAPublicKey());

        // Only the signature against this certificate's key and the token lifetime are checked.
        var validationParameters = new TokenValidationParameters
        {
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = rsaKey
        };

        return validationParameters;
    }

    private X509Certificate2[] GetAuthCertificates()
    {
        try
        {
            return _securityProvider.GetAuthCertificates().ToArray();
        }
        catch (Exception e)
        {
            _logger.Error($"Get authentication certificates error. Message: '{e.Message}'.");
            _logger.Debug($"Stack trace: {e.StackTrace}");
            // With an empty array no certificate is tried, and Authenticate reports the
            // invalid-certificate message.
            return Array.Empty<X509Certificate2>();
        }
    }

    private Claim[] CreateClaims(X509Certificate2 certificate)
    {
        // The thumbprint lets later code tell which certificate authenticated the caller.
        var certificateThumbprintClaim = new Claim(ClaimTypes.CertificateThumbprint, certificate.Thumbprint);

        var claims = new[]
        {
            certificateThumbprintClaim
        };

        return claims;
    }

    /// <summary>
    /// Assigned once in the constructor and shared by all authentication calls on this instance.
    /// </summary>
    private ILogger _logger;
    private IUserDataProvider _accountProvider;
    private ISecurityProvider _securityProvider;
}
