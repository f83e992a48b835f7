/*
 * Authentication modes: none, CHAP, mutual CHAP and basic.
 */
namespace DraroVia.Common.Authentication.DTO
{
    public enum EAuthenticationType
    {
        None,
        Chap,
        MutualChap,
        Basic
    }
}
