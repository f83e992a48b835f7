/*
 * Wraps a DtoAuthenticationData credential record and works out its authentication type from the
 * values each constructor receives. Data coming in or going out passes through a new DTO or
 * through Clone, not through the private instance itself: the copy constructor, the DTO
 * constructor and GetDtoObject all do this. Read-only properties expose the stored fields.
 * Validate compares a login and password only when the type is Basic.
 */
using System;
using DraroVia.Common.Authentication.DTO;

namespace DraroVia.Common.Authentication
{
    public sealed class AuthenticationData : IAuthenticationData
    {
        private DtoAuthenticationData _authData;

        public AuthenticationData()
        {
            _authData = new DtoAuthenticationData
            {
                AuthenticationType = EAuthenticationType.None
            };
        }

        public AuthenticationData(AuthenticationData copyInstance)
        {
            // A null source gives a fresh DTO whose type is left at the DTO's own default rather
            // than set to None here.
            if (copyInstance == null)
            {
                _authData = new DtoAuthenticationData();
            }
            else
                _authData = new DtoAuthenticationData(copyInstance._authData);
        }

        public AuthenticationData(string login, string password)
        {
            _authData = new DtoAuthenticationData
            {
                AuthenticationType = EAuthenticationType.Basic,
                Login = login,
                Password = password
            };
        }

        public AuthenticationData(string chapLogin, string chapPassword, string mutualChapLogin,
            string mutualChapPassword)
        {
            _authData = new DtoAuthenticationData();
            // Both the CHAP login and the CHAP password are required. If either is null or empty,
            // the type becomes None and no credentials are stored, including any mutual ones.
            if (string.IsNullOrEmpty(chapLogin) || string.IsNullOrEmpty(chapPassword))
            {
                _authData.AuthenticationType = EAuthenticationType.None;
            }
            else
            {
                // MutualChap is chosen only when both the mutual name and the mutual secret are
                // non-empty. For example, ("u", "p", "m", "") gives plain Chap, and the mutual
                // values are dropped.
                if (!string.IsNullOrEmpty(mutualChapLogin))
                {
                    _authData.AuthenticationType = string.IsNullOrEmpty(mutualChapPassword)
                        ? EAuthenticationType.Chap
                        : EAuthenticationType.MutualChap;
                }
                else
                {
                    _authData.AuthenticationType = EAuthenticationType.Chap;
                }

                _authData.ChapLogin = chapLogin;
                _authData.ChapPassword = chapPassword;
                // This early return leaves MChapName and MChapSecret unset for plain Chap.
                if (_authData.AuthenticationType != EAuthenticationType.MutualChap)
                    return;
                _authData.MChapName = mutualChapLogin;
                _authData.MChapSecret = mutualChapPassword;
            }
        }

        public AuthenticationData(DtoAuthenticationData dtoAuthData)
        {
            if (dtoAuthData != null)
            {
                _authData = dtoAuthData.Clone() as DtoAuthenticationData;
            }
            else
            {
                _authData = new DtoAuthenticationData();
            }
        }

        public static AuthenticationData CreateAnonymous()
        {
            // The initializer replaces the DTO built by the parameterless constructor. Unlike that
            // constructor, this one sets Login and Password to empty strings instead of leaving
            // them unassigned.
            return new AuthenticationData
            {
                _authData = new DtoAuthenticationData
                {
                    AuthenticationType = EAuthenticationType.None,
                    Login = "",
                    Password = ""
                }
            };
        }

        public string Login => _authData.Login;
        public string Password => _authData.Password;
        public string ChapLogin => _authData.ChapLogin;
        public string ChapPassword => _authData.ChapPassword;
        public string MutualChapName => _authData.MChapName;
        public string MutualChapPassword => _authData.MChapSecret;
        public EAuthenticationType AuthenticationType => _authData.AuthenticationType;

        public bool Validate(string login, string password)
        {
            // Every type other than Basic fails, even Chap credentials whose values happen to
            // match. The comparison uses string.Equals, which is ordinal and case-sensitive.
            if (_authData.AuthenticationType != EAuthenticationType.Basic)
                return false;

            return _authData.Login.Equals(login) && _authData.Password.Equals(password);
        }

        public DtoAuthenticationData GetDtoObject()
        {
            // Hands out a new DTO built from the stored one, so callers do not receive the private
            // instance.
            return new DtoAuthenticationData(_authData);
        }
    }
}
