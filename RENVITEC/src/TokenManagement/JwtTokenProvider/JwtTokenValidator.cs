/*
 * Checks a token's validity window against the current UTC time, widening the window on both ends
 * by the configured clock skew, and logs which bound failed. Both method signatures match the
 * lifetime and replay validator delegates of TokenValidationParameters.
 */
using System;
using Microsoft.IdentityModel.Tokens;
using NLog;

namespace TokenManagement.JwtTokenProvider
{
    public class JwtTokenValidator : ITokenValidator
    {
        private static ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        public bool ValidateTokenLifeTime(DateTime? notBefore, DateTime? expires,
            SecurityToken securityToken, TokenValidationParameters validationParameters)
        {
            var utcNow = DateTime.UtcNow;

            // With a five-minute skew, a ValidTo of 12:00 passes at 12:04 (cutoff 11:59) and fails
            // at 12:06 (cutoff 12:01).
            if (securityToken?.ValidTo < (utcNow - validationParameters.ClockSkew))
            {
                _logger.Info($"The JWT token has already expired. [ValidTo: {securityToken.ValidTo}, CurrentTime: {utcNow}, ClockSkew: {validationParameters.ClockSkew.TotalSeconds} sec]");
                return false;
            }

            // Mirrors the expiry check for tokens whose start lies in the future beyond the
            // allowed skew.
            if (securityToken?.ValidFrom > (utcNow + validationParameters.ClockSkew))
            {
                _logger.Info($"The JWT token time is invalid. [ValidFrom: {securityToken.ValidFrom}, CurrentTime: {utcNow}, ClockSkew: {validationParameters.ClockSkew.TotalSeconds} sec]");
                return false;
            }

            return true;
        }

        public bool ValidateTokenReplay(DateTime? expirationTime, string securityToken, TokenValidationParameters validationParameters)
        {
            return true;
        }
    }
}
