namespace DraroVia.Common.Security
{
    /// <summary>
    /// Subject of the certificates the security provider issues.
    /// </summary>
    public class SSLCertificateParameters
    {
        /// <summary>
        /// GetValidCertificate uses this for the CA's common name. The host gets the IP or the host
        /// name.
        /// </summary>
        public string CommonName { get; set; }

        public string StateOrProvinceName { get; set; }

        public string CountryName { get; set; }

        public string EmailAddress { get; set; }

        public string OrganizationName { get; set; }

        public string OrganizationalUnitName { get; set; }
    }
}
