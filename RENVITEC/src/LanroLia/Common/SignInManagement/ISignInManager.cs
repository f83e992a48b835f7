/*
 * Contracts for sign-in: a manager logs in, logs out, renews tokens and finds a session user by
 * token. It also exposes token validation parameters and, through ISessionTerminator, removes
 * sessions by claim.
 */
using Common.SignInManagement.Dto;
using Microsoft.IdentityModel.Tokens;
using LanroLia.Common.SignInManagement.Dto;
using System.Threading.Tasks;

namespace LanroLia.Common.SignInManagement
{
    public interface ITokenValidator
    {
        TokenValidationParameters TokenValidationParameters { get; }
    }

    public interface ITokenValidatorsCollection
    {
        /// <summary>
        /// Holds several validation parameter sets, where ITokenValidator exposes a single one.
        /// </summary>
        TokenValidationParameters[] TokenValidationParameters { get; }
    }

    public interface ISessionTerminator
    {
        void RemoveSessionsByClaim(string claimType, string claimValue);
    }

    public interface ISignInManager : ISessionTerminator
    {
        ITokenValidator TokenValidator { get; }

        SignInContext Login(LoginParams loginParams);

        Task<bool> LogoutAsync(string token);
        
        Task<AuthTokens> RenewJwtAsync(string token);

        UserSessionContext GetUserByToken(string token);
    }
}
