/*
 * Combines several sign-in managers behind one interface. Login and JWT renewal try each manager
 * in array order and return the first result that does not throw, logging each failure. Session
 * removal calls every manager and logs failures instead of rethrowing them. Logout and user lookup
 * pick a single manager by matching the token's amr claim to each manager's validator
 * authentication type.
 */
using DraroVia.Common.Log;
using LanroLia.Common.SignInManagement;
using LanroLia.Common.SignInManagement.Dto;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace AggregatedSignInManage
{
    public class AggregatedSignInManager : ISignInManager, ISessionTerminator
    {
        /// <summary>
        /// Constructor argument order decides which manager is tried first in Login and
        /// RenewJwtAsync.
        /// </summary>
        private ISignInManager[] _signInManagers;
        private NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public AggregatedSignInManager(params ISignInManager[] signInManagers)
        {
            _signInManagers = signInManagers;
        }

        public void RemoveSessionsByClaim(string claimType, string claimValue)
        {
            // Every manager is called even after an earlier one throws, so the caller cannot tell
            // a partial failure.
            foreach (var manager in _signInManagers)
                try
                {
                    manager.RemoveSessionsByClaim(claimType, claimValue);
                }
                catch (Exception ex)
                {
                    _logger.Info($"Remove session by claim error: {ex.Message}");
                    _logger.Debug($"Stack trace: {ex.StackTrace}");
                }
        }


        /// <summary>
        /// Token routing reads the inner managers' validators, never this property.
        /// </summary>
        public ITokenValidator TokenValidator => throw new NotImplementedException();

        public SignInContext Login(LoginParams loginParams)
        {
            foreach (var manager in _signInManagers)
                try
                {                    
                    // The first manager that returns wins, even if its context reports a failed
                    // login; later managers are not tried.
                    return manager.Login(loginParams);
                }
                catch (Exception ex) 
                {
                    _logger.Info($"Login error: {ex.Message}");
                    _logger.Debug($"Stack trace: {ex.StackTrace}");
                }

            // Reached only when every manager throws or the array is empty.
            return new SignInContext(new Authentication.AuthenticationContext("Unknown error."));
        }

        public Task<bool> LogoutAsync(string token)
        {
            return GetSignInManagerBasedOnToken(token).LogoutAsync(token);
        }

        public async Task<AuthTokens> RenewJwtAsync(string token)
        {
            foreach (var manager in _signInManagers)
                try {                    
                    return await manager.RenewJwtAsync(token);
                }
                catch (Exception ex)
                {
                    _logger.Info($"Renew JWT error: {ex.Message}");
                    _logger.Debug($"Stack trace: {ex.StackTrace}");
                }
            // Null signals that every manager threw or none was given.
            return null;
        }

        public Common.SignInManagement.Dto.UserSessionContext GetUserByToken(string token)
        {
            return GetSignInManagerBasedOnToken(token).GetUserByToken(token);
        }


        private ISignInManager GetSignInManagerBasedOnToken(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            if (handler.CanReadToken(token))
            {
                var tokenObject = handler.ReadJwtToken(token);
                // A token without an amr claim yields an empty string, matching only a manager
                // whose authentication type is empty.
                var authType = tokenObject.Claims?.FirstOrDefault(p => p.Type == JwtRegisteredClaimNames.Amr)?.Value ?? string.Empty;
                // When several managers share an authentication type, the earliest in the array is
                // chosen.
                var signInManager = _signInManagers.FirstOrDefault(p => p.TokenValidator.TokenValidationParameters.AuthenticationType == authType);
                if (signInManager == null)
                    throw new Exception($"Token not supported. SignInManager for token was not found. [AuthenticationType: '{authType}']");
                return signInManager;
            }

            throw new Exception("Token not supported.");
        }
    }
}
