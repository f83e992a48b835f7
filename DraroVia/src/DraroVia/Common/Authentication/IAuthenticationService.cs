using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.Authentication.Token;
using DraroVia.Common.Configuration;
using System;

namespace DraroVia.Common.Authentication
{
    /// <summary>
    /// The validator methods exist so they can be plugged into TokenValidationParameters, which
    /// makes their signatures fixed.
    /// </summary>
    public interface IAuthenticationService : IPlatformService
    {
        /// <summary>
        /// Gets user store for checking result of authentication via AccountManager
        /// </summary>
        IUserStore<DtoUser> GetUserStore();
        IRoleStore<DtoUserRole> GetRoleStore();

        /// <summary>
        /// Gets token validator
        /// </summary>
        bool TokenLifeTimeValidator(DateTime? notBefore, DateTime? expires, SecurityToken securityToken,
            TokenValidationParameters validationParameters);

        /// <summary>
        /// The parameters must match the TokenReplayValidator delegate in
        /// Microsoft.IdentityModel.Tokens. Changing them breaks assignment to
        /// TokenValidationParameters.TokenReplayValidator.
        /// </summary>
        bool TokenReplayValidator(DateTime? expirationTime, string securityToken,
            TokenValidationParameters validationParameters);

        /// <summary>
        /// Gets credentials for signing key and issuing party
        /// </summary>
        TokenValidationParameters GetTokenValidationParameters();

        TokenGeneratorParameters GetTokenGenerationParameters();

        string GetLoginToken(string subjectName);
        /// <summary>
        /// The autologin argument maps onto a refresh-token flag, so keep its meaning aligned with
        /// ITokenGenerator.GenerateRefreshToken.
        /// </summary>
        string GenerateRefreshToken(string username, string sessionId, bool autologin);
    }
}
