using DraroVia.Common.Authentication.DTO;
using System;
using DraroVia.Common.DTO;

namespace DraroVia.Common.Authentication.Identity
{
    /// <summary>
    /// Manager for user management
    /// </summary>
    public interface IAccountManager
    {
        /// <summary>
        /// Создает и возвращает AccountManager
        /// </summary>
        IAccountManager Initialize(IServiceProvider services);

        /// <summary>
        /// Tries to login user with provided credentials and 'autologin' option - token is valid for a long time
        /// </summary>
        DtoStatus Login(string username, string password, bool autologin);
        /// <summary>
        /// Besides plain password login, covers multi-factor, external-token and refresh logins.
        /// </summary>
        DtoStatus Login(DtoLoginParams loginParams);
        DtoStatus LoginOTP(DtoLoginOTPParams loginParams);

        /// <summary>
        /// Executes user logout with corresponding token
        /// </summary>
        DtoStatus Logout(string token);

        /// <summary>
        /// Tries to register new user with username and password
        /// </summary>
        DtoStatus Register(string username, string password);

        /// <summary>
        /// In UserAccountManager the user is built from token claims only, without a store lookup.
        /// </summary>
        DtoStatus WhoAmI(string token);

        /// <summary>
        /// Renew user tokens by platform session jwt token
        /// </summary>
        DtoStatus RenewJwt(string token);

        /// <summary>
        /// Searches for a user by username
        /// </summary>
        DtoUser FindUserByName(string name);

        /// <summary>
        /// Searches for a user by id
        /// </summary>
        DtoUser FindUserById(string id);

        /// <summary>
        /// Invokes on new user creation event
        /// </summary>
        event EventHandler<UserAccountEventArgs> UserAdded;

        /// <summary>
        /// Exchanges a signed updater token for a new session; the user id comes from its
        /// unique_name claim.
        /// </summary>
        DtoStatus LoginUpdater(string updaterToken);
    }
}
