using System;
using DraroVia.Common.Configuration;
using DraroVia.Common.Authentication.DTO;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Authentication
{
    /// <summary>
    /// This is a platform service for User authentication
    /// </summary>
    public interface IAuthorizationService : IPlatformService
    {
        /// <summary>
        /// Initializes AuthorizationService by IServiceProvider at platform startup
        /// </summary>
        /// <param name="services"></param>
        void Initialize(IServiceProvider services);

        /// <summary>
        /// Tries to login user with submitted credentials
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="autologin">Auto-login (Token is valid for a long time.)</param>
        DtoStatus Login(string username, string password, bool autologin = false);
        /// <summary>
        /// Chooses between password, multi-factor, external-token and refresh login by the flags in
        /// loginParams.
        /// </summary>
        DtoStatus Login(DtoLoginParams loginParams);
        /// <summary>
        /// Second step of a multi-factor login; needs the flow token returned by the password step
        /// for the same username.
        /// </summary>
        DtoStatus LoginOTP(DtoLoginOTPParams loginParams);
        void ValidateOTP(string username, string OTP);

        /// <summary>
        /// Performs user logging out procedure with submitted token
        /// </summary>
        /// <param name="token"></param>
        bool Logout(string token);

        /// <summary>
        /// Prolongs the session lifetime
        /// </summary>
        /// <param name="token"></param>
        string RenewJwt(string token);

        /// <summary>
        /// Registration of new user
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        DtoUser RegisterUser(string username, string password);

        /// <summary>
        /// Searches for a user by token
        /// </summary>
        DtoUser FindUserByToken(string token);

        /// <summary>
        /// Searches for a user by name
        /// </summary>
        DtoUser FindUserByName(string name);
        
        /// <summary>
        /// Searches for a user by id
        /// </summary>
        DtoUser FindUserById(string id);

        /// <summary>
        /// Invokes, when a user was added, beeing the parameter
        /// </summary>
        event Action<DtoUser> UserAdded;

        /// <summary>
        /// Exchanges a token signed with the platform key for a new session token.
        /// </summary>
        DtoStatus LoginUpdater(string updaterToken);
        /// <summary>
        /// Lockout length comes from BanTime; zero means the default time.
        /// </summary>
        void BanUser(DtoBanUserParams banParams);
    }
}
