using DraroVia.Common.Security;
using LanroLia.Core.Security;

namespace Miverel.LanroLia.Common.Security.Plugin
{
    /// <summary>
    /// Creates the console's security provider (HTTPS certificate made by OpenSSL, auth-certificate store).
    /// </summary>
    public class SecurityProviderFactory
    {
        private readonly SSLCertificateParameters _certificateParameters;

        /// <summary>
        /// The parameters are kept as given; each Create call builds a new SecurityProvider from
        /// them.
        /// </summary>
        public SecurityProviderFactory(SSLCertificateParameters certificateParameters)
        {
            _certificateParameters = certificateParameters;
        }

        public ISecurityProvider Create()
        {
            return new SecurityProvider(_certificateParameters);
        }
    }
}
