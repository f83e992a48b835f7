/*
 * Supplies the node's HTTPS and root CA certificates, loading them through CertificateStore and,
 * when the matching Generate flag allows, creating them with OpenSslService and saving them back.
 * The file paths always come from management configuration, and the same options object is shared
 * with the store. HTTPS generation first ensures a root CA exists, because the new certificate's
 * parameters point at the root certificate and key files. X509 and PFX exports are built by
 * OpenSSL from the stored files, not from in-memory bytes. It also builds CSRs and turns imported
 * PEM or PFX files into a PemCertificate pair.
 */
using MetricsStore.Security;
using MetricsStore.Security.OpenSSL;
using MetricsStore.Utils.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraroVia.Common;
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NLog;
using System.Net.Http;

namespace MetricsStore.Security
{
    public class MSSecurityProvider : ISecurityProvider
    {
        /// <summary>
        /// Standard object identifier of the X.509 Subject Alternative Name extension, used to find
        /// that extension in a certificate.
        /// </summary>
        private const string OidSubjectAlternativeName = "2.5.29.17";

        private readonly ILogger _logger;

        private readonly CertificateStore _certificateStore;

        private readonly OpenSslService _openSslService;

        private readonly CertificatesOptions _certificatesOptions;

        public MSSecurityProvider(CertificatesOptions certificatesOptions)
        {
            _logger = PlatformLogManager.GetDefaultLogger();

            // A null argument becomes default options with both Generate flags false, so missing
            // certificates then lead to exceptions rather than to generation.
            if (certificatesOptions == null)
                certificatesOptions = new CertificatesOptions();

            // All four paths are replaced from management config, discarding any the caller set;
            // only the Generate flags the caller chose survive.
            var managementConfig = SMConfigHelper.GetManagementConfig();
            certificatesOptions.HttpsCertPath = managementConfig.HttpsCertPath;
            certificatesOptions.HttpsPrivateKeyPath = managementConfig.HttpsPrivateKeyPath;
            certificatesOptions.CARootCertPath = managementConfig.CARootCertPath;
            certificatesOptions.CARootPrivateKeyPath = managementConfig.CARootPrivateKeyPath;
            _certificateStore = new CertificateStore(certificatesOptions);
            _certificatesOptions = certificatesOptions;

            var openSslSettings = new OpenSslServiceOptions();
            // The OpenSSL working folder is deleted before the service is created; a failure there
            // is only logged, and construction continues.
            CleanTempFolder(openSslSettings.WorkingFolder);

            _openSslService = new OpenSslService(openSslSettings);
        }

        #region ISecurityProvider

        public X509Certificate2 GetHttpsCertificate(string ipForCertificate, SSLCertificateParameters SSLCertificateSettings = null)
        {
            _logger.Debug(Messages.Info.GettingHttpsX509Cert);
            // Called first because it may restore a backup or generate files, and it throws when
            // no certificate is available; the PFX below is built from the files at the store's
            // paths.
            var pemCert = GetHttpsCertificate();

            byte[] pfxCertificate = null;
            if (pemCert != null)
            {
                // Built without an IP, so CommonName falls back to the default value.
                var certParameters = GetCertificateParameters();
                certParameters.HttpsCertificatePath = _certificateStore.GetHttpsCertPath();
                certParameters.HttpsPrivateKeyPath = _certificateStore.GetHttpsPrivateKeyPath();

                pfxCertificate = _openSslService.GeneratePfxCertificate(certParameters);
            }

            _logger.Debug(Messages.Info.HttpsX509CertRetrieved);
            return new X509Certificate2(pfxCertificate);
        }

        public X509Certificate2[] GetAuthCertificates()
        {
            // Returns a one-element array holding the HTTPS certificate.
            var authCert = GetHttpsCertificate(null, null);
            return new X509Certificate2[] { authCert };
        }

        public bool AddCertificate(byte[] certificateRawData) => OpenSSLHelper.AddCertificateToStore(certificateRawData);

        public PemCertificate GetHttpsCertificate()
        {
            var httpsCertificate = _certificateStore.GetHttpsCertificate();

            // Generation happens only when nothing was loaded and the flag is set; a certificate
            // already on disk is returned without inspecting its contents.
            if (httpsCertificate == null && _certificatesOptions.GenerateHttpsCertificate)
                httpsCertificate = GenerateHttpsCertificate();

            if (httpsCertificate == null)
                throw new InvalidOperationException(Messages.Error.HttpsCertMissing);

            return httpsCertificate;
        }

        public PemCertificate GetRootCertificate()
        {
            var rootCertificate = _certificateStore.GetRootHttpsCertificate();

            // Same pattern as the HTTPS lookup: load, then generate only if allowed, otherwise
            // throw.
            if (rootCertificate == null && _certificatesOptions.GenerateRootCertificate)
                rootCertificate = GenerateRootCertificate();

            if (rootCertificate == null)
                throw new InvalidOperationException(Messages.Error.RootCertNotFound);

            return rootCertificate;
        }

        #endregion

        #region Dynamic methods

        public SslCertificateRequestInfo GenerateCsr(SslCertificateParameters parameters)
        {
            _logger.InfoContext().BindAsJson("paramters", parameters).LogMethodStarted(nameof(GenerateCsr));
            var csr = _openSslService.GenerateCertificateRequest(parameters);
            _logger.InfoContext().LogMethodFinished(nameof(GenerateCsr));

            return csr;
        }
        public byte[] ExportCACertificatePfx()
        {
            _logger.InfoContext().LogMethodStarted(nameof(ExportCACertificatePfx));
            
            // May generate and save a root CA as a side effect when the flag allows, so the root
            // files read next exist.
            var httpsCertificate = GetRootCertificate();
            if (httpsCertificate != null)
            {
                // The root files are passed through the same HttpsCertificatePath and
                // HttpsPrivateKeyPath fields that the HTTPS PFX export uses.
                var certParameters = new SslCertificateParameters();
                certParameters.HttpsCertificatePath = _certificateStore.GetRootCertPath();
                certParameters.HttpsPrivateKeyPath = _certificateStore.GetRootPrivateKeyPath();

                var pfxCertificate = _openSslService.GeneratePfxCertificate(certParameters);
                _logger.InfoContext().LogMethodFinished(nameof(ExportCACertificatePfx));

                return pfxCertificate;
            }
            return null;
        }


        public byte[] ExportCACertificateCrt()
        {
            _logger.InfoContext().LogMethodStarted(nameof(ExportCACertificateCrt));

            var httpsCertificate = GetRootCertificate();
            if (httpsCertificate != null)
            {
                // Returns the stored root certificate file bytes unchanged, without the key.
                var crCert = File.ReadAllBytes(_certificateStore.GetRootCertPath());
                _logger.InfoContext().LogMethodFinished(nameof(ExportCACertificateCrt));

                return crCert;
                
            }
            return null;
        }

        public PemCertificate ParseImportedCertificate(string certificateFilePath, string privateKeyFilePath, string keyPassphrase)
        {
            _logger.InfoMethodStarted(nameof(ParseImportedCertificate));

            // A key path counts only when it is non-empty and the file exists; otherwise the
            // certificate file alone must supply the key.
            bool HasPrivateKeyFile = !string.IsNullOrEmpty(privateKeyFilePath) &&
                File.Exists(privateKeyFilePath);
            if (HasPrivateKeyFile)
            {
                // The key is validated before the certificate format is checked, so a bad key file
                // is reported first.
                _openSslService.ValidatePemPrivateKey(privateKeyFilePath);
                _logger.Debug(Messages.Debug.ImportedPrivateKeyValidatedSuccessfully);
            }

            byte[] pemCertificate;
            byte[] pemPrivateKey;

            bool isPfxCertificate = false;
            var isPemCertificate = _openSslService.IsPemCertificate(certificateFilePath);
            // PFX detection runs only when there is no separate key file, and it uses the
            // passphrase, so a wrong passphrase makes a PFX look like neither format.
            if (!HasPrivateKeyFile)
                isPfxCertificate = _openSslService.IsPfxCertificate(certificateFilePath, keyPassphrase);

            if (!isPfxCertificate && !isPemCertificate)
                throw new ArgumentException(Messages.Error.FailedToValidateCertificateFormat);

            // If PEM files provided, return pem content as-is
            if (HasPrivateKeyFile)
            {
                // PFX detection was skipped on this path, so the certificate must have been
                // detected as PEM; both files are returned byte for byte.
                pemCertificate = File.ReadAllBytes(certificateFilePath);
                pemPrivateKey = File.ReadAllBytes(privateKeyFilePath);
                _logger.Info(Messages.Info.ReturningValidPemPair);

                return new PemCertificate(pemCertificate, pemPrivateKey);
            }
            else if (isPfxCertificate)
            {
                _logger.Debug(Messages.Debug.ParsingAsPfx);

                // Certificate and key are both extracted from the one PFX file with the same
                // passphrase.
                pemCertificate = _openSslService.GetCertificateFromPfx(certificateFilePath, keyPassphrase);
                pemPrivateKey = _openSslService.GetPrivateKeyFromPfx(certificateFilePath, keyPassphrase);

                _logger.Info(Messages.Info.PfxCertificateParsedSuccessfully);
                return new PemCertificate(pemCertificate, pemPrivateKey);
            }
            else
            {
                _logger.Debug(Messages.Debug.ParsingAsPem);

                // PEM with no separate key file: the key is read from the same file as the
                // certificate, with the passphrase passed along.
                pemCertificate = _openSslService.GetCertificateFromPem(certificateFilePath);
                pemPrivateKey = _openSslService.GetPrivateKeyFromPem(certificateFilePath, keyPassphrase);

                _logger.Info(Messages.Info.PemCertificateParsedSuccessfully);
                return new PemCertificate(pemCertificate, pemPrivateKey);
            }
        }

        #endregion

        private SslCertificateParameters GetCertificateParameters(string IPAddress = null)
        {
            SslCertificateParameters result = new SslCertificateParameters()
            {
                CACommonName = "MiveRel Local CA",
                CALifetimeInDays = 1095,
                CommonName = IPAddress ?? "SWNode",
                OrganizationName = "MiveRel Software Inc",
                OrganizationalUnitName = "MiveRel Software Inc",
                EmailAddress = "noreply@miverel.example",
                LocalityOrCityName = "TBD",
                StateOrProvinceName = "Massachusetts",
                CountryName = "US",
            };

            var hostsIPs = GetAllHostsIP();
            if (hostsIPs != null)
                result.IPAddresses.AddRange(hostsIPs);
            // Skips the add when the IP is already listed, so there is no duplicate entry.
            if (!string.IsNullOrEmpty(IPAddress) && !result.IPAddresses.Contains(IPAddress))
                result.IPAddresses.Add(IPAddress);

            return result;
        }

        /// <summary>
        /// Valid only when the IP is among the certificate's SAN values; a certificate without a
        /// SAN extension counts as invalid, and a failed check is logged with the SAN list and the
        /// IP.
        /// </summary>
        private bool IsCertificateValid(PemCertificate certificate, string IP)
        {
            
            var cert = new X509Certificate2(certificate.GetCertificate());
            var sans = GetSubjectAlternativeNames(cert);

            bool isCertificateForCurrentHostValid = sans != null && sans.Contains(IP);
            if (!isCertificateForCurrentHostValid)
            {
                _logger.ErrorContext(Messages.Error.CurrentHttpsCertIsInvalid)
                    .BindAsJson("SubjectAlternativeNames", sans)
                    .Bind("CurrentNodeIP", IP)
                    .Log();
            }
            return isCertificateForCurrentHostValid;
        }
        private List<string> GetAllHostsIP()
        {
            // Returns null, so the null check in GetCertificateParameters adds no host addresses.
            return null;
        }

        private List<string> GetSubjectAlternativeNames(X509Certificate2 certificate)
        {
            var sanExtension = certificate.Extensions[OidSubjectAlternativeName];
            if (sanExtension == null)
                return null;

            // Get the value of the extension
            var formattedSanContent = new AsnEncodedData(sanExtension.Oid, sanExtension.RawData).Format(false);

            string[] sanArray = formattedSanContent.Split(',');
            List<string> result = new();
            foreach (var it in sanArray)
            {
                result.Add(it.Replace('=', ':').Split(':', 2)[1].Trim());
            }
            return result;
        }

        private PemCertificate GenerateRootCertificate()
        {
            _logger.Info(Messages.Info.GeneratingRootCert);
            var rootCertificate = _openSslService.GenerateRootCertificate(GetCertificateParameters());
            // Saved at once so later lookups and HTTPS generation find the root files on disk.
            _certificateStore.SaveRootHttpsCertificate(rootCertificate);
            _logger.Info(Messages.Info.RootCertGenerated);

            return rootCertificate;
        }

        private PemCertificate GenerateHttpsCertificate()
        {
            _logger.Info(Messages.Info.HttpsCertNotFoundOrInvalid);
            // Called for its side effect: it loads the root, generates it, or throws, so the root
            // files exist before their paths go to OpenSSL.
            GetRootCertificate();

            var certParameters = GetCertificateParameters();
            certParameters.RootCACertificatePath = _certificateStore.GetRootCertPath();
            certParameters.RootCAPrivateKeyPath = _certificateStore.GetRootPrivateKeyPath();

            var httpsCertificate = _openSslService.GenerateCertificate(certParameters);
            _certificateStore.SaveHttpsCertificate(httpsCertificate);
            _logger.Info(Messages.Info.HttpsCertGenerated);

            return httpsCertificate;
        }

        #region Utility methods

        private void CleanTempFolder(string tempFolder)
        {
            try
            {
                // Recursive delete; any exception, such as one from a locked file, is logged and
                // swallowed so the constructor is not stopped.
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Messages.Error.FailedToCleanTempFolder);
            }
        }
        #endregion
    }
}
