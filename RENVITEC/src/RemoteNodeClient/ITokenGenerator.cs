/*
 * Holds an access token, its username and host, refreshable on demand.
 */
namespace RemoteNodeClient
{
    public interface ITokenGenerator
    {
        string Token { get; }

        string Username { get; }

        string Ip { get; }

        void RefreshToken();
    }
}
