/*
 * Supplies TLS certificates for the platform from PEM files on disk, creating a local CA and a
 * host certificate with openssl when needed, and reads from or adds to the current user's personal
 * certificate store. GetValidCertificate checks the host files with IsValid, regenerates them
 * under a shared lock, and in every path hands the result to GeneratePfxFileFromPem, which turns
 * the PEM pair into a PKCS#12 certificate. The CA files are regenerated only when they themselves
 * fail IsValid, so an existing CA keeps signing new host certificates. Each store method opens the
 * store through OpenStore and disposes it when done.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using DraroVia.Common.Log;
using DraroVia.Utils;
using MetricsStore.Security.OpenSSL;
using NLog;

namespace DraroVia.Common.Security
{
    /// <summary>
    /// Platform certificates: a CA and a host certificate created with openssl and kept on disk,
    /// and the certificate store of the current user.
    /// </summary>
    public static class OpenSSLHelper
    {
        /// <summary>
        /// Object identifier of the X.509 Subject Alternative Name extension, looked up in IsValid
        /// to read the names a certificate is issued for.
        /// </summary>
        private const string SubjectAltNameOid = "2.5.29.17";
        private static readonly ILogger Logger = PlatformLogManager.GetDefaultLogger();
        /// <summary>
        /// Serializes GetValidCertificate so two callers cannot check and regenerate the same files
        /// at the same time.
        /// </summary>
        private static readonly object SyncObj = new object();
        /// <summary>
        /// Default folder for the CA and host files, next to the application binaries; used
        /// whenever a path argument is null.
        /// </summary>
        private static readonly string DefaultDirectory = Path.Combine(AppContext.BaseDirectory, "Certificates");

        /// <summary>
        /// Current IP address of the host.
        /// </summary>
        public static string IPAddress => NetHelper.GetIPAddresses().FirstOrDefault();

        /// <summary>
        /// Returns the host certificate (with its private key) from PEM files. If the files are missing, expired or not issued
        /// for <paramref name="ipAddress"/> and <paramref name="createIfInvalid"/> is set, creates them (and the CA if needed) with openssl.
        /// </summary>
        public static X509Certificate2 GetValidCertificate(string ipAddress, SSLCertificateParameters sslParams, bool createIfInvalid,
            string rootCertificatePath = null, string certificatePath = null, string privateKeyPath = null)
        {
            // Null paths fall back to rootCA.crt, host.crt and host.key in the default folder.
            rootCertificatePath ??= Path.Combine(DefaultDirectory, "rootCA.crt");
            certificatePath ??= Path.Combine(DefaultDirectory, "host.crt");
            privateKeyPath ??= Path.Combine(DefaultDirectory, "host.key");
            // The CA private key sits beside the CA certificate with a .key extension, e.g.
            // Certificates/rootCA.crt gives Certificates/rootCA.key.
            var rootKeyPath = Path.ChangeExtension(rootCertificatePath, ".key");

            lock (SyncObj)
            {
                // Without createIfInvalid the files are not checked at all and are loaded as they
                // are, so missing or expired files are not replaced here.
                if (createIfInvalid && !IsValid(certificatePath, privateKeyPath, ipAddress))
                {
                    // The four files may point to different folders, so each one's folder is
                    // created before openssl writes into it.
                    foreach (var path in new[] { rootCertificatePath, rootKeyPath, certificatePath, privateKeyPath })
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));

                    var openSsl = new OpenSslService(new OpenSslServiceOptions());
                    // Subject fields come from sslParams when given; the host common name is the
                    // requested IP address, or the machine's host name when the address is null or
                    // empty.
                    var certParams = new SslCertificateParameters
                    {
                        CACommonName = sslParams?.CommonName ?? "Platform Local CA",
                        CALifetimeInDays = 1095,
                        CommonName = string.IsNullOrEmpty(ipAddress) ? Dns.GetHostName() : ipAddress,
                        OrganizationName = sslParams?.OrganizationName,
                        OrganizationalUnitName = sslParams?.OrganizationalUnitName,
                        EmailAddress = sslParams?.EmailAddress,
                        StateOrProvinceName = sslParams?.StateOrProvinceName,
                        CountryName = sslParams?.CountryName,
                        RootCACertificatePath = rootCertificatePath,
                        RootCAPrivateKeyPath = rootKeyPath,
                        HttpsCertificatePath = certificatePath,
                        HttpsPrivateKeyPath = privateKeyPath
                    };

                    // The CA is checked only for presence and dates (null address) and replaced
                    // only when that fails; otherwise the new host certificate is signed by the
                    // existing CA.
                    if (!IsValid(rootCertificatePath, rootKeyPath, null))
                    {
                        Logger.Info("Creating CA certificate '{0}'", rootCertificatePath);
                        openSsl.GenerateRootCertificate(certParams);
                    }

                    Logger.Info("Creating host certificate '{0}' for '{1}'", certificatePath, certParams.CommonName);
                    // Reached whenever the host files failed the check, even when the CA was kept.
                    openSsl.GenerateCertificate(certParams);
                }

                // Loaded inside the lock so a caller never reads files midway through another
                // caller's regeneration.
                return GeneratePfxFileFromPem(certificatePath, privateKeyPath);
            }
        }

        /// <summary>
        /// Loads a PEM certificate and its private key as a PKCS#12 certificate usable by TLS servers.
        /// </summary>
        public static X509Certificate2 GeneratePfxFileFromPem(string certificatePath, string privateKeyPath)
        {
            // The PEM-loaded copy is only an intermediate and is disposed after the export.
            using var pem = X509Certificate2.CreateFromPemFile(certificatePath ?? Path.Combine(DefaultDirectory, "host.crt"),
                privateKeyPath ?? Path.Combine(DefaultDirectory, "host.key"));
            // Exporting to PFX and loading it back gives a certificate whose key comes from a
            // PKCS#12 blob rather than the PEM import; the null password matches the unprotected
            // export.
            return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pfx), null);
        }

        public static X509Certificate2 GetCertificateFromStore(string thumbprint)
        {
            using var store = OpenStore(OpenFlags.ReadOnly);
            // Matches the thumbprint without requiring a valid chain (validOnly false) and returns
            // null when nothing matches.
            return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
        }

        public static X509Certificate2Collection GetCertificatesFromStore()
        {
            using var store = OpenStore(OpenFlags.ReadOnly);
            return store.Certificates;
        }

        public static bool AddCertificateToStore(byte[] certificateRawData)
        {
            try
            {
                using var store = OpenStore(OpenFlags.ReadWrite);
                // Any failure, including bytes that do not parse as a certificate, is logged and
                // reported as false instead of thrown.
                store.Add(X509CertificateLoader.LoadCertificate(certificateRawData));
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to add certificate to the store.");
                return false;
            }
        }

        private static X509Store OpenStore(OpenFlags flags)
        {
            // Personal store of the current user; the caller owns the opened store and must
            // dispose it.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(flags);
            return store;
        }

        private static bool IsValid(string certificatePath, string privateKeyPath, string ipAddress)
        {
            // Both the certificate and its key file must exist; the key file's contents are not
            // checked here.
            if (!File.Exists(certificatePath) || !File.Exists(privateKeyPath))
                return false;
            try
            {
                using var cert = X509CertificateLoader.LoadCertificateFromFile(certificatePath);
                // Rejects certificates not yet valid or already expired at the moment of the
                // check.
                if (cert.NotBefore > DateTime.Now || cert.NotAfter <= DateTime.Now)
                    return false;
                // An empty address means only existence and dates matter, as in the CA check.
                if (string.IsNullOrEmpty(ipAddress))
                    return true;
                // A certificate without a Subject Alternative Name extension cannot match an
                // address and counts as invalid.
                var ext = cert.Extensions[SubjectAltNameOid];
                if (ext == null)
                    return false;
                var san = new X509SubjectAlternativeNameExtension(ext.RawData);
                return san.EnumerateIPAddresses().Select(a => a.ToString()).Concat(san.EnumerateDnsNames())
                          .Contains(ipAddress, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                // A file that cannot be parsed is treated like a missing one, so with
                // createIfInvalid it gets regenerated.
                Logger.Warn("Certificate '{0}' is not usable: {1}", certificatePath, e.Message);
                return false;
            }
        }
    }
}
