/*
 * Immutable pair of access and refresh tokens. SignInContext's one-argument constructor sets both
 * to null.
 */
namespace LanroLia.Common.SignInManagement.Dto
{
    public class AuthTokens
    {
        public AuthTokens(AccessToken accessToken, RefreshToken refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public AccessToken AccessToken { get; }
        
        public RefreshToken RefreshToken { get; }
    }
}
