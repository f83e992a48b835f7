using Microsoft.IdentityModel.Tokens;
using System;

namespace DraroVia.Common.Authentication.Token
{
    /// <summary>
    /// User token validator
    /// </summary>
    public interface ITokenValidator
    {
        /// <summary>
        /// Delegate for validating the token lifetime
        /// </summary>
        /// <param name="notBefore">The time before token is not valid</param>
        /// <param name="expires">The time token becomes invalid</param>
        /// <param name="securityToken">Security token</param>
        /// <param name="validationParameters">Token validation parameters</param>
        bool ValidateTokenLifeTime(DateTime? notBefore, DateTime? expires, SecurityToken securityToken,
            TokenValidationParameters validationParameters);

        /// <summary>
        /// Delegate for validating the token replay
        /// </summary>
        /// <param name="expirationTime">The time token becomes invalid</param>
        /// <param name="securityToken">Security token</param>
        /// <param name="validationParameters">Token validation parameters</param>
        bool ValidateTokenReplay(DateTime? expirationTime, string securityToken,
            TokenValidationParameters validationParameters);

        /// <summary>
        /// Validates installer flow token by username
        /// </summary>
        /// <param name="flowToken">Installer flow token</param>
        /// <param name="username">Installer username</param>
        bool ValidateFlowToken(string flowToken, string username);
    }
}
