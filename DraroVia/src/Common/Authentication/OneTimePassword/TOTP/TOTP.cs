// One-time passwords are checked by the PAM OTP service (see DraroVia.Utils.Linux.Pam.PamUtils.OtpServiceName);
// the namespace is imported by UserAccountManager.
namespace Common.Authentication.OneTimePassword.TOTP
{
}
