using Microsoft.IdentityModel.Tokens;
using System;

namespace DraroVia.Common.Authentication.Token
{
    /// <summary>
    /// Settings for the token generator. Raw key bytes and the SecurityKey instances are separate
    /// fields, and nothing here ties them together. Session and flow lifetimes are minutes as
    /// double, while refresh lifetimes are TimeSpan values.
    /// </summary>
    public class TokenGeneratorParameters
    {
        /// <summary>
        /// Symmetric signing key for session token.
        /// </summary>
        public byte[] SecretKey;

        /// <summary>
        /// Symmetric signing key for flow token.
        /// </summary>
        public byte[] FlowTokenSecretKey;

        /// <summary>
        /// Token security algorithm.
        /// </summary>
        public string SecurityAlg;

        /// <summary>
        /// Secret key instance.
        /// </summary>
        public SecurityKey SignKey;

        /// <summary>
        /// Flow token secret key instance.
        /// </summary>
        public SecurityKey FlowTokenKey;

        /// <summary>
        /// Token issuer name.
        /// </summary>
        public string Issuer;

        /// <summary>
        /// Token audience name.
        /// </summary>
        public string Audience;

        /// <summary>
        /// User session lifetime in minutes.
        /// </summary>
        public double LifetimeMinutes;

        /// <summary>
        /// Flow token lifetime in minutes.
        /// </summary>
        public double FlowTokenLifetimeMinutes;

        /// <summary>
        /// Short refresh token lifetime
        /// </summary>
        public TimeSpan RefreshTokenLifetime;

        /// <summary>
        /// Long refresh token lifetime
        /// </summary>
        public TimeSpan RefreshTokenLongLifetime;
    }
}
