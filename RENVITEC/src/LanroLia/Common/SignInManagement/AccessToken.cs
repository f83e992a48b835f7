/*
 * Keeps an access token string as its own read-only type.
 */
namespace LanroLia.Common.SignInManagement
{
    public class AccessToken
    {
        public AccessToken(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
