/*
 * Connects the IAuthenticate interface to an IAccountController. Authenticate rebuilds the
 * incoming data as local types, passes it to the controller, and maps the returned user context
 * back into an AuthenticationContext.
 */
using AccountProvider;
using Authentication.CommonAccountProviders;
using System;
using UserManagement.DTO;

namespace Authentication.CommonAccountProviders
{
    internal class CommonAuthenticationAdapter : IAuthenticate
    {
        private IAccountController _accountProvider;
        public CommonAuthenticationAdapter(IAccountController accountProvider)
        {
            _accountProvider = accountProvider;
        }

        public AuthenticationContext Authenticate(IAuthenticationData authenticationData)
        {
            var context = _accountProvider.Authenticate(Convert(authenticationData));
            return Convert(context);
        }

        private AuthenticationData Convert(IAuthenticationData authenticationData) {
            // The caller's SSO data is not passed on directly but wrapped as the LoginData of a
            // new SSOData, so the controller always receives this class's own types.
            AccountProvider.ISingleSignOnData data = new SSOData()
            {
                LoginData = authenticationData.SSOData
            };
            return new AuthenticationData(authenticationData.Username, authenticationData.Password, authenticationData.OriginSystem, data);
        }
        private AuthenticationContext Convert(AccountProvider.Models.UserAuthenticationContext userAuthenticationContext) {
            // A missing user yields a null UserContext instead of a dereference failure. Otherwise
            // the user's Domain is passed along with the user.
            UserContext user = userAuthenticationContext.User == null ? null : new UserContext(userAuthenticationContext.User, userAuthenticationContext.User.Domain);
            return new AuthenticationContext(userAuthenticationContext.Successfully, user, userAuthenticationContext.ErrorMessage);
        }
    }
}
