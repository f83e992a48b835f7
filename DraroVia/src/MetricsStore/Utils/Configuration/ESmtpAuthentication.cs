/*
 * SMTP security options; None has value 0, so it is the default for an unset field.
 */
namespace MetricsStore.Utils.Configuration
{
    public enum ESmtpAuthentication
    {
        None,

        Ssl,

        StartTls,
    }
}
