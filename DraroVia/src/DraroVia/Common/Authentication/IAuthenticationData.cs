/*
 * Read-only credentials: plain login, CHAP and mutual CHAP pairs, and authentication mode.
 */
namespace DraroVia.Common.Authentication
{
    public interface IAuthenticationData
    {
        string Login { get; }

        string Password { get; }

        string ChapLogin { get; }

        string ChapPassword { get; }

        string MutualChapName { get; }

        string MutualChapPassword { get; }

        DTO.EAuthenticationType AuthenticationType { get; }
    }
}
