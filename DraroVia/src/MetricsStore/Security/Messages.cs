/*
 * Holds the fixed log and exception texts used by the security code, grouped into nested Info,
 * Error and Debug classes. Being const strings, they are compiled into each place that uses them.
 * Texts with a {0} placeholder need a value substituted before use.
 */
namespace MetricsStore.Security
{
    internal class Messages
    {
        internal class Info
        {
            public const string GeneratingAuthCert = "Authentication Certificate was not found.";

            public const string AuthCertGenerated = "Authentication Certificate was generated successfully.";

            public const string GeneratingRootCert = "Root certificate not found. Generating new one...";

            public const string RootCertGenerated = "Root certificate generated successfully.";

            /// <summary>
            /// Logged by GenerateHttpsCertificate when the HTTPS pair has to be created.
            /// </summary>
            public const string HttpsCertNotFoundOrInvalid = "Https certificate was not found or invalid.";

            public const string HttpsCertGenerated = "Https certificate was generated successfully!";

            public const string GettingHttpsX509Cert = "Begin getting X509 Https Certificate.";

            public const string HttpsX509CertRetrieved = "X509 Https Certificate retrieved successfully.";

            public const string PfxCertificateParsedSuccessfully = "PFX certificate parsed successfully.";

            public const string PemCertificateParsedSuccessfully = "Pem certificate parsed successfully.";

            /// <summary>
            /// Logged when ParseImportedCertificate returns a PEM certificate and a separate key
            /// file unchanged.
            /// </summary>
            public const string ReturningValidPemPair = "Valid PEM certificate and private key files were provided. Returning their contents as-is without parsing.";
        }
        internal class Error
        {
            /// <summary>
            /// Message of the InvalidOperationException that GetRootCertificate throws when no root
            /// exists and generation is off.
            /// </summary>
            public const string RootCertNotFound = "Root certificate was not found and generation of new Root certificate is disabled in settings!";
            /// <summary>
            /// The {0} placeholder takes a resource name.
            /// </summary>
            public const string ResourceNotFound = "The specified resource '{0}' not found in the embedded resources.";

            /// <summary>
            /// Message of the InvalidOperationException that GetHttpsCertificate throws when no
            /// HTTPS pair exists and generation is off.
            /// </summary>
            public const string HttpsCertMissing = "Https certificate was not found and generation of new Https certificate is disabled in settings!";

            /// <summary>
            /// Logged by IsCertificateValid together with the SAN list and the current node IP.
            /// </summary>
            public const string CurrentHttpsCertIsInvalid = "Https certificate is invalid or not issued for current node!";

            /// <summary>
            /// Logged when deleting the OpenSSL working folder fails during construction.
            /// </summary>
            public const string FailedToCleanTempFolder = "Failed to clean temp folder.";

            /// <summary>
            /// The {0} placeholder takes the error text.
            /// </summary>
            public const string FailedToValidatePrivateKey = "Failed to validate private key! [error: '{0}'].";

            /// <summary>
            /// Thrown by ParseImportedCertificate when the file is detected as neither PFX nor PEM;
            /// it covers a wrong passphrase, because PFX detection uses it.
            /// </summary>
            public const string FailedToValidateCertificateFormat = "Failed to validate certificate format or provided password is invalid! Certificate must be in PFX or PEM format.";

            public const string FailedToReadCertificateAsPfx = "Failed to read certificate as PFX.";

            public const string FailedToReadCertificateAsPem = "Failed to read certificate as PEM.";
        }
        internal class Debug
        {
            public const string ParsingAsPfx = "Begin parsing PFX certificate to pem certificate file and private key file.";
            public const string ParsingAsPem = "Begin parsing PEM certificate to pem certificate file and private key file.";

            public const string ImportedPrivateKeyValidatedSuccessfully = "Imported PEM private key validated successfully.";
        }
    }
}
