/*
 * Names the custom claim type that records which certificate signed the token.
 */
namespace TokenAuthentication;

public abstract class ClaimTypes
{
    public const string CertificateThumbprint = "SignByCertificateThumbprint";
}
