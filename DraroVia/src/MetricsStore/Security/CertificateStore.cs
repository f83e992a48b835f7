/*
 * Reads and writes the root CA and HTTPS certificate pairs as raw file bytes wrapped in
 * PemCertificate, using the paths held in a shared CertificatesOptions instance. A pair is loaded
 * only when both its certificate file and its private-key file exist; otherwise the getter returns
 * null and the caller decides whether to generate one. Before the HTTPS pair is read, a pending
 * backup pair is moved into place, so a backup left next to the live files wins over them. Saving
 * creates any missing directories, then writes the certificate and then the key.
 */
using DraroVia.Common.Log;
using DraroVia.Common.Security;
using DraroVia.Utils;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace MetricsStore.Security
{
    internal class CertificateStore
    {
        /// <summary>
        /// Same instance that MSSecurityProvider fills with paths, and paths are read from it on
        /// every call rather than copied at construction.
        /// </summary>
        private readonly CertificatesOptions _options;

        private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        public CertificateStore(CertificatesOptions certificatesOptions)
        {
            _options = certificatesOptions;
        }

        public PemCertificate GetRootHttpsCertificate()
        {
            // Both files must exist; a lone certificate or a lone key counts as missing and yields
            // null.
            if (File.Exists(_options.CARootCertPath) && File.Exists(_options.CARootPrivateKeyPath))
            {
                return new PemCertificate(File.ReadAllBytes(_options.CARootCertPath), File.ReadAllBytes(_options.CARootPrivateKeyPath));
            }

            return null;
        }

        public PemCertificate GetHttpsCertificate()
        {
            // Runs first so that a pending .backup pair replaces the live files before they are
            // read.
            TryRestoreHttpsCertificateBackup();

            if (File.Exists(_options.HttpsCertPath) && File.Exists(_options.HttpsPrivateKeyPath))
            {               
                return new PemCertificate(File.ReadAllBytes(_options.HttpsCertPath), File.ReadAllBytes(_options.HttpsPrivateKeyPath));
            }

            return null;
        }

        /// <summary>
        /// Saves Root <see cref="PemCertificate"/> to default location.
        /// </summary>
        /// <param name="certificate">The certificate to save.</param>
        public void SaveRootHttpsCertificate(PemCertificate certificate)
        { 
            _logger.Debug("Saving Root certificate to " + _options.CARootCertPath);
            // Certificate and key may sit in different folders, so each gets its own
            // CreateDirectory call; WriteAllBytes overwrites any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(_options.CARootCertPath)); // Create directory if it doesn't exist
            File.WriteAllBytes(_options.CARootCertPath, certificate.GetCertificate());
            Directory.CreateDirectory(Path.GetDirectoryName(_options.CARootPrivateKeyPath)); // Create directory if it doesn't exist
            // Written after the certificate, so if this write fails the certificate file already
            // holds the new bytes.
            File.WriteAllBytes(_options.CARootPrivateKeyPath, certificate.GetPrivateKey());
        }

        /// <summary>
        /// Saves Https <see cref="PemCertificate"/> to default location.
        /// </summary>
        /// <param name="certificate">The certificate to save.</param>
        public void SaveHttpsCertificate(PemCertificate certificate)
        {
            _logger.Debug("Saving Https certificate to " + _options.HttpsCertPath);
            Directory.CreateDirectory(Path.GetDirectoryName(_options.HttpsCertPath)); // Create directory if it doesn't exist
            File.WriteAllBytes(_options.HttpsCertPath, certificate.GetCertificate());
            Directory.CreateDirectory(Path.GetDirectoryName(_options.HttpsPrivateKeyPath)); // Create directory if it doesn't exist
            File.WriteAllBytes(_options.HttpsPrivateKeyPath, certificate.GetPrivateKey());
        }

        /// <summary>
        /// These path getters let MSSecurityProvider hand on-disk locations to OpenSSL, which works
        /// from the files rather than from PemCertificate bytes.
        /// </summary>
        public string GetHttpsCertPath()
        {
            return _options.HttpsCertPath;
        }

        public string GetHttpsPrivateKeyPath()
        {
            return _options.HttpsPrivateKeyPath;
        }

        public string GetRootCertPath()
        {
            return _options.CARootCertPath;
        }

        public string GetRootPrivateKeyPath()
        {
            return _options.CARootPrivateKeyPath;
        }


        /// <summary>
        /// Checks for backup of Https certificate and restores it if exists.
        /// </summary>
        private void TryRestoreHttpsCertificateBackup()
        {
            // The backup sits beside the live file with ".backup" appended, for example https.crt
            // next to https.crt.backup.
            string backupCertPath = _options.HttpsCertPath + ".backup";
            string backupKeyPath = _options.HttpsPrivateKeyPath + ".backup";
  
            // Both backups must exist; a single backup file is ignored and left in place.
            if (File.Exists(backupCertPath) && File.Exists(backupKeyPath))
            {
                _logger.Debug("Restoring Https Certificate backup from " + backupCertPath);
                // Copies with overwrite before deleting anything, so if a copy throws the backups
                // remain for the next attempt.
                File.Copy(backupCertPath, _options.HttpsCertPath, true);
                File.Copy(backupKeyPath, _options.HttpsPrivateKeyPath, true);
                File.Delete(backupCertPath);
                File.Delete(backupKeyPath);
            }
        }
    }
}
