/*
 * Keeps a refresh token string as a read-only type separate from AccessToken.
 */
namespace LanroLia.Common.SignInManagement.Dto
{
    public class RefreshToken
    {
        public string Value { get; }

        public RefreshToken(string value)
        {
            Value = value;
        }
    }
}
