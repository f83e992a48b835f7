/*
 * Creates and inspects TLS certificates by running the openssl command line through sh, working on
 * files in a fresh temp folder for each call. Each public method builds a Session, which picks the
 * folder and every input and output path (caller-supplied paths replace the defaults) and deletes
 * the folder on dispose when DeleteTempFiles is set. Config files are filled in from the option
 * templates. OpenSslTool turns each step into one quoted openssl command, and the results are read
 * back from disk as bytes or text. For a host certificate, the CA config and the host config must
 * both be written before the CSR is created and signed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetricsStore.Utils;

using DraroVia.Common.Log;
using DraroVia.Common.Security;

namespace MetricsStore.Security.OpenSSL;

public sealed class OpenSslService
{
    private readonly OpenSslServiceOptions _options;

    private readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

    public OpenSslService(OpenSslServiceOptions options)
    {
        // A null options argument falls back to the defaults; the shared working folder is created
        // here, once per service instance.
        _options = options ?? new OpenSslServiceOptions();
        Directory.CreateDirectory(_options.WorkingFolder);
    }

    public PemCertificate GenerateRootCertificate(SslCertificateParameters certParams)
    {
        _logger.DebugContext("Generating Root certificate").BindAsJson(certParams).Log();

        using Session session = new(certParams, GetTempFolder(), _options.DeleteTempFiles);
        CreateCAConfigFile(session);
        // The CA config has to exist before CreateCertificateFiles runs req -x509 with it. The new
        // key is generated unencrypted.
        CreateCertificateFiles(session, true);
        // When RootCACertificatePath or RootCAPrivateKeyPath is set, the files land there and
        // outlive the session. Otherwise they sit in the temp folder and are read back before it
        // is deleted.
        byte[] certificate = File.ReadAllBytes(session.caCertPath);
        byte[] key = File.ReadAllBytes(session.caKeyPath);
        return new PemCertificate(certificate, key);
    }

    public PemCertificate GenerateCertificate(SslCertificateParameters certParams)
    {
        _logger.DebugContext("Generating Host certificate").BindAsJson(certParams).Log();

        using Session session = new(certParams, GetTempFolder(), _options.DeleteTempFiles);
        // Both configs are needed: the host config drives the CSR and the CA config drives the
        // signing. The CA certificate and key come from RootCACertificatePath and
        // RootCAPrivateKeyPath when set; otherwise those paths point into the temp folder that was
        // just created, which holds no CA files at this point.
        CreateCAConfigFile(session);
        CreateHostConfigFile(session);
        CreateCertificateFiles(session);
        byte[] cert = File.ReadAllBytes(session.certPath);
        byte[] key = File.ReadAllBytes(session.keyPath);
        return new PemCertificate(cert, key);
    }

    public byte[] GeneratePfxCertificate(SslCertificateParameters certParams)
    {
        _logger.DebugContext("Generating Pfx certificate").BindAsJson(certParams).Log();

        using Session session = new(certParams, GetTempFolder(), _options.DeleteTempFiles);
        // Nothing is generated here. The existing certificate and key at HttpsCertificatePath and
        // HttpsPrivateKeyPath (or the temp-folder defaults) are packed into a PKCS#12 file with an
        // empty export password, written to PfxCertPath when it is given.
        OpenSslTool cli = new();
        cli.ConvertPemToPfx(session.certPath, session.keyPath, session.pfxCertPath);
        return File.ReadAllBytes(session.pfxCertPath);
    }

    public SslCertificateRequestInfo GenerateCertificateRequest(SslCertificateParameters certParams)
    {
        _logger.DebugContext("Generating certificate request").BindAsJson(certParams).Log();

        using Session session = new(certParams, GetTempFolder(), _options.DeleteTempFiles);
        // Only the host config is written because no CA is involved. The new key goes to
        // HttpsPrivateKeyPath if set; otherwise it goes into the temp folder and is removed with
        // the session when DeleteTempFiles is true.
        CreateHostConfigFile(session);
        OpenSslTool cli = new();
        cli.CreateCsr(session.configPath, session.csrPath, session.keyPath);
        return new SslCertificateRequestInfo { RawText = File.ReadAllText(session.csrPath) };
    }

    public void ValidatePemPrivateKey(string privateKeyPath)
    {
        // Passes only when openssl rsa -check prints the success text. Any failure, including a
        // timeout, is logged and rethrown as ArgumentException carrying the original message.
        try
        {
            OpenSslTool cli = new();
            cli.ValidatePrivateKey(privateKeyPath);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            _logger.Error(Messages.Error.FailedToValidatePrivateKey, ex.Message);
            throw new ArgumentException($"Failed to validate private key! [error: '{ex.Message}'].");
        }
    }

    public bool IsPfxCertificate(string certPath, string keyPassphrase)
    {

        // Any exception, whether from a wrong passphrase, a file that is not PKCS#12 or a timeout,
        // is logged and reported as false instead of being thrown.
        try
        {
            OpenSslTool cli = new();
            cli.ValidatePfxCertificate(certPath, keyPassphrase);
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, Messages.Error.FailedToReadCertificateAsPfx);
            return false;
        }
    }

    public bool IsPemCertificate(string certPath)
    {
        // Follows the same pattern as IsPfxCertificate: openssl x509 must parse the file,
        // otherwise the method logs the error and returns false.
        try
        {
            OpenSslTool cli = new();
            cli.ValidatePemCertificate(certPath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, Messages.Error.FailedToReadCertificateAsPem);
            return false;
        }
    }

    public byte[] GetCertificateFromPfx(string pfxPath, string password)
    {
        using Session session = new(new SslCertificateParameters { PfxCertPath = pfxPath }, GetTempFolder(), _options.DeleteTempFiles);
        // Only PfxCertPath is set, so the extracted certificate goes to host.crt in the temp
        // folder and is read back before the folder is removed.
        OpenSslTool cli = new();
        cli.GetCertificateFromPfx(session.pfxCertPath, password, session.certPath);
        return File.ReadAllBytes(session.certPath);
    }

    public byte[] GetPrivateKeyFromPfx(string pfxPath, string password)
    {
        using Session session = new(new SslCertificateParameters { PfxCertPath = pfxPath }, GetTempFolder(), _options.DeleteTempFiles);
        OpenSslTool cli = new();
        // The password opens the PFX, and -nodes makes openssl write the extracted key without
        // encryption.
        cli.GetPrivateKeyFromPfx(session.pfxCertPath, password, session.keyPath);
        return File.ReadAllBytes(session.keyPath);
    }

    public byte[] GetCertificateFromPem(string singleFilePemPath)
    {
        using Session session = new(new SslCertificateParameters { SingleFilePemPath = singleFilePemPath }, GetTempFolder(), _options.DeleteTempFiles);
        OpenSslTool cli = new();
        // openssl x509 reads the first certificate in the combined PEM file and writes it out on
        // its own.
        cli.GetCertificateFromPem(session.singleFilePemPath, session.certPath);
        return File.ReadAllBytes(session.certPath);
    }

    public byte[] GetPrivateKeyFromPem(string singleFilePemPath, string password)
    {
        using Session session = new(new SslCertificateParameters { SingleFilePemPath = singleFilePemPath }, GetTempFolder(), _options.DeleteTempFiles);
        OpenSslTool cli = new();
        // The password only decrypts the source key. pkey is given no output cipher, so the key it
        // writes is unencrypted.
        cli.GetPrivateKeyFromPem(session.singleFilePemPath, password, session.keyPath);
        return File.ReadAllBytes(session.keyPath);
    }

    private void CreateCertificateFiles(Session session, bool createRootOnly = false)
    {
        OpenSslTool cli = new();
        // openssl ca needs its index database to exist before it signs, so an empty index.txt and
        // its .attr companion are written before any openssl call.
        File.WriteAllText(session.caDatabasePath, string.Empty);
        File.WriteAllText(session.caDatabasePath + ".attr", string.Empty);

        if (createRootOnly)
        {
            // Root mode stops after the self-signed CA certificate; no CSR or host certificate is
            // made.
            cli.CreateCertAuthority(session.caConfigPath, session.caCertPath, session.caKeyPath, session.certParams.CALifetimeInDays);
            return;
        }

        // The CSR step writes the host key and the request, and the ca step then signs that
        // request with the CA named in the CA config, so the two calls cannot be swapped.
        cli.CreateCsr(session.configPath, session.csrPath, session.keyPath);
        cli.CreateCertFromCsr(session.caConfigPath, session.csrPath, session.certPath);
    }

    private void CreateHostConfigFile(Session session)
    {
        List<string> subjectAlternateNames = new List<string>();

        // The common name always becomes the first subject alternative name. It is typed IP: when
        // it parses as an IP address and DNS: otherwise.
        if(System.Net.IPAddress.TryParse(session.certParams.CommonName, out _))
        {
            subjectAlternateNames.Add("IP:" + session.certParams.CommonName);
        }
        else
        {
            subjectAlternateNames.Add("DNS:" + session.certParams.CommonName);
        }

        if(session.certParams.DomainNames?.Count > 0)
        {
            subjectAlternateNames.AddRange(session.certParams.DomainNames.Select(i=>"DNS:"+i));
        }

        if(session.certParams.IPAddresses?.Count > 0)
        {
            subjectAlternateNames.AddRange(session.certParams.IPAddresses.Select(i => "IP:" + i));
        }
        var altNames = string.Join(", ", subjectAlternateNames.Distinct());

        // Keys are the literal placeholders in the host template. An empty value removes its whole
        // template line in CreateConfigFile.
        var parameters = new Dictionary<string, string>
        {
            { "<commonName>", session.certParams.CommonName },
            { "<organizationName>", session.certParams.OrganizationName },
            { "<organizationalUnitName>", session.certParams.OrganizationalUnitName },
            { "<emailAddress>", session.certParams.EmailAddress },
            { "<localityOrCityName>", session.certParams.LocalityOrCityName },
            { "<stateOrProvinceName>", session.certParams.StateOrProvinceName },
            { "<countryName>", session.certParams.CountryName },
            { "<altNames>", altNames }
        };
    
        CreateConfigFile(_options.HostTemplateConfigText, parameters, session.configPath);
    }

    private void CreateCAConfigFile(Session session)
    {
        // The CA subject takes CACommonName, not CommonName. CALifetimeInDays fills the validity
        // placeholder and is also passed as -days when the root certificate is created.
        var parameters = new Dictionary<string, string>
        {
            { "<dir>", session.workingFolder },
            { "<certificateAuthorityCertificate>", session.caCertPath },
            { "<certificateAuthorityPrivateKey>", session.caKeyPath },
            { "<validityInDays>", session.certParams.CALifetimeInDays.ToString() },
            { "<commonName>", session.certParams.CACommonName },
            { "<organizationName>", session.certParams.OrganizationName },
            { "<organizationalUnitName>", session.certParams.OrganizationalUnitName },
            { "<emailAddress>", session.certParams.EmailAddress },
            { "<localityOrCityName>", session.certParams.LocalityOrCityName },
            { "<stateOrProvinceName>", session.certParams.StateOrProvinceName },
            { "<countryName>", session.certParams.CountryName }
        };
        
        CreateConfigFile(_options.CARootTemplateConfigText, parameters, session.caConfigPath);
    }

    private string GetTempFolder()
    {
        // Each call gets its own randomly named subfolder under WorkingFolder, so sessions work in
        // separate folders; the Session constructor creates it.
        return Path.Combine(_options.WorkingFolder, Path.GetRandomFileName());
    }

    private static void CreateConfigFile(string configTemplate, Dictionary<string, string> placeholders, string outConfigFilePath)
    {
        // Lines whose placeholder value is null or empty are cut out first; Multiline makes ^ and
        // $ match at each line, and the line break itself stays. If the replacement ran first,
        // those lines would remain with empty values and could no longer be found by placeholder.
        foreach (var pair in placeholders)
        {
            if (string.IsNullOrEmpty(pair.Value))
            {
                configTemplate = System.Text.RegularExpressions.Regex.Replace(configTemplate, $"^.*{pair.Key}.*$", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline);
            }
        }

        var contents = new System.Text.StringBuilder(configTemplate, configTemplate.Length * 2);
        // Each remaining placeholder is replaced at every place it occurs, not just the first.
        foreach (var pair in placeholders)
        {
            contents.Replace(pair.Key, pair.Value);
        }

        File.WriteAllText(outConfigFilePath, contents.ToString());
    }


    #region Nested Classes

    /// <summary>
    /// Holds one call's temp folder and every file path its openssl steps use. Paths supplied in
    /// the parameters replace the defaults; Dispose deletes only the temp folder, so caller files
    /// kept elsewhere remain.
    /// </summary>
    private sealed class Session : IDisposable
    {
        private const string CAConfigName = "certAuthority.cnf";
        private const string CACertName = "certAuthority.crt";
        private const string CAKeyName = "certAuthority.key";
        private const string CADatabaseName = "index.txt";
        private const string HostConfigName = "host.cnf";
        private const string HostKeyName = "host.key";
        private const string HostCsrName = "host.csr";
        private const string HostCertName = "host.crt";
        private const string HostPfxCertName = "host.pfx";
        private const string HostPemCertName = "host.pem";

        /// <summary>
        /// Used only to tag the log entry written when deleting the folder fails.
        /// </summary>
        public readonly string id = Guid.NewGuid().ToString("N");

        public readonly SslCertificateParameters certParams;
        public readonly string workingFolder = "";
        private readonly bool _deleteWorkingFolder;

        public readonly string caConfigPath;
        public readonly string caCertPath;
        public readonly string caKeyPath;
        public readonly string caDatabasePath;
        public readonly string configPath;
        public readonly string keyPath;
        public readonly string csrPath;
        public readonly string certPath;
        public readonly string pfxCertPath;
        public readonly string singleFilePemPath;

        public Session(SslCertificateParameters certParams, string workingFolder, bool deleteWorkingFolder = true)
        {
            this.certParams = certParams;
            // This must be assigned before the other GetFullPath calls. At this point the field
            // still holds its empty initializer, so GetFullPath only converts the given folder's
            // backslashes; for example, C:\w\abc becomes C:/w/abc.
            this.workingFolder = GetFullPath(workingFolder);
            _deleteWorkingFolder = deleteWorkingFolder;
            this.caConfigPath = GetFullPath(CAConfigName);
            // Caller-supplied CA paths get forward slashes like the defaults; the host key,
            // certificate, PFX and PEM overrides below are used as given.
            this.caCertPath = certParams.RootCACertificatePath?.Replace('\\', '/') ?? GetFullPath(CACertName);
            this.caKeyPath = certParams.RootCAPrivateKeyPath?.Replace('\\', '/') ?? GetFullPath(CAKeyName);
            this.caDatabasePath = GetFullPath(CADatabaseName);
            this.configPath = GetFullPath(HostConfigName);
            this.keyPath = certParams.HttpsPrivateKeyPath ?? GetFullPath(HostKeyName);
            this.csrPath = GetFullPath(HostCsrName);
            this.certPath = certParams.HttpsCertificatePath ?? GetFullPath(HostCertName);
            this.pfxCertPath = certParams.PfxCertPath ?? GetFullPath(HostPfxCertName);
            this.singleFilePemPath = certParams.SingleFilePemPath ?? GetFullPath(HostPemCertName);
            // This uses the constructor argument, not the normalized field; both name the same
            // folder.
            Directory.CreateDirectory(workingFolder);
        }

        public void Dispose()
        {
            // When deletion is off, the folder and every file in it are kept.
            if (_deleteWorkingFolder == false) return;

            try
            {
                // A failed delete is logged with the session id and folder but not thrown, so the
                // caller still receives its result.
                Directory.Delete(workingFolder, recursive: true);
            }
            catch (Exception ex)
            {
                PlatformLogManager.GetDefaultLogger()
                    .ErrorContext(ex, "Failed to delete temp folder")
                    .Bind("ID", "Folder", id, workingFolder)
                    .Log();
            }
        }

        private string GetFullPath(string filePath)
        {
            // Using unix style path separators.
            return System.IO.Path.Combine(workingFolder, filePath).Replace('\\', '/');
        }
    }

    private sealed class OpenSslTool
    {
        /// <summary>
        /// Every openssl invocation gets 5000 ms; exceeding it surfaces as an OpenSslException.
        /// </summary>
        private const int DefaultTimeout = 5000;
        /// <summary>
        /// Substring expected in the rsa -check output. If it is absent, validation fails even when
        /// the command exits cleanly.
        /// </summary>
        private const string PrivateKeyValidationSuccess = "RSA key ok";

        public void CreateCertAuthority(string inConfigPath, string outCertPath, string outKeyPath, int validityInDays)
        {
            // -x509 makes req output a self-signed certificate instead of a request, and -nodes
            // leaves the new 2048-bit RSA key unencrypted.
            string command = $"req -config {Quote(inConfigPath)} -x509 -days {validityInDays} -out {Quote(outCertPath)} -newkey rsa:2048 -keyout {Quote(outKeyPath)} -nodes";
            ExecuteCommand(command);
        }

        public void CreateCsr(string inConfigPath, string outCsrPath, string outKeyPath)
        {
            string command = $"req -config {Quote(inConfigPath)} -out {Quote(outCsrPath)} -newkey rsa:2048 -keyout {Quote(outKeyPath)} -nodes";
            ExecuteCommand(command);
        }

        public void CreateCertFromCsr(string inConfigPath, string inCsrPath, string outCertPath)
        {
            // -batch suppresses the sign and commit prompts, and -create_serial starts a serial
            // file when none exists, so signing runs without input.
            string command = $"ca -batch -config {Quote(inConfigPath)} -create_serial -in {Quote(inCsrPath)} -out {Quote(outCertPath)}";
            ExecuteCommand(command);
        }

        public void ConvertPemToPfx(string inCertPath, string inKeyPath, string outPfxCertPath)
        {
            // pass: with nothing after it sets an empty export password.
            string command = $"pkcs12 -export -in {Quote(inCertPath)} -inkey {Quote(inKeyPath)} -out {Quote(outPfxCertPath)} -passout {Quote("pass:")}";
            ExecuteCommand(command);
        }

        public void GetCertificateFromPfx(string pfxPath, string pfxPassword, string outCertPath)
        {
            string command = $"pkcs12 -in {Quote(pfxPath)} -nokeys -out {Quote(outCertPath)} -passin {Quote("pass:" + pfxPassword)}";
            ExecuteCommand(command);
        }

        public void GetPrivateKeyFromPfx(string pfxPath, string pfxPassword, string outKeyPath)
        {
            string command = $"pkcs12 -in {Quote(pfxPath)} -nocerts -out {Quote(outKeyPath)} -passin {Quote("pass:" + pfxPassword)} -nodes";
            ExecuteCommand(command);
        }

        public void GetCertificateFromPem(string singleFilePemPath, string outCertPath)
        {
            string command = "x509 -outform pem -in " + Quote(singleFilePemPath) + " -out " + Quote(outCertPath);
            ExecuteCommand(command);
        }

        public void GetPrivateKeyFromPem(string singleFilePemPath, string inPassword, string outKeyPath)
        {
            string command = $"pkey -inform pem -in {Quote(singleFilePemPath)} -outform pem -out {Quote(outKeyPath)} -passin {Quote("pass:" + inPassword)}";
            ExecuteCommand(command);
        }

        public void ValidatePrivateKey(string inKeyPath)
        {
            string output = ExecuteCommand("rsa -check -noout -in " + Quote(inKeyPath));
            if (!output.Contains(PrivateKeyValidationSuccess))
            {
                throw new OpenSslException("Openssl failed to validate private key."
                    + Environment.NewLine
                    + $"Validation output: '{output}'.");
            }
        }

        public void ValidatePfxCertificate(string certPath, string keyPassphrase)
        {
            // The command succeeding is the only check; -noout keeps it from printing the
            // contents.
            ExecuteCommand("pkcs12 -in " + Quote(certPath) + " -info -noout -passin " + Quote("pass:" + keyPassphrase));
        }

        public void ValidatePemCertificate(string certPath)
        {
            ExecuteCommand("x509 -in " + Quote(certPath) + " -text -noout");
        }

        public string ExecuteCommand(string command)
        {
            try
            {
                // The whole command line goes through sh -c, which is why every argument is
                // wrapped by Quote.
                var cli = DraroVia.Utils.ShellHelper.CreateCommand("sh", "-c", "openssl " + command).SetSettings(TimeSpan.FromMilliseconds(DefaultTimeout), false, false);
                cli.Execute();

                // A zero exit code is not enough: stderr that contains "error" or starts with
                // "help:" also counts as a failure.
                if (cli.ExitCode != 0 || cli.Error.Contains("error") || cli.Error.StartsWith("help:"))
                {
                    ThrowCommandFailedException(command, cli.Output, cli.Error);
                }

                return cli.Output;
            }
            catch (DraroVia.Utils.ShellCommandTimeoutException)
            {
                ThrowTimeoutException(command, DefaultTimeout);
            }

            // Both Throw helpers always throw, so this line only satisfies the return type.
            return null;
        }

        private static void ThrowTimeoutException(string command, int milliseconds)
        {
            throw new OpenSslException("An openssl command failed due to timeout."
                + Environment.NewLine
                + $"Command: '{HidePasswords(command)}'."
                + Environment.NewLine
                + $"Timeout: '{milliseconds}ms'.");
        }

        private static void ThrowCommandFailedException(string command, string output, string error)
        {
            throw new OpenSslException("An openssl error occurred while executing command."
                + Environment.NewLine
                + $"Command: '{HidePasswords(command)}'."
                + Environment.NewLine
                + $"Output: '{output}'."
                + Environment.NewLine
                + $"Error: '{error}'.");
        }

        private static string HidePasswords(string command)
        {
            // Masks everything after pass: up to the closing quote, stepping over the '\''
            // sequences that Quote inserts. Example: -passin 'pass:ab'\''c' becomes -passin
            // 'pass:***'.
            return System.Text.RegularExpressions.Regex.Replace(command ?? string.Empty, @"pass:(?:[^']|'\\'')*", "pass:***");
        }

        private static string Quote(string value)
        {
            // Single-quotes the value for sh and turns each embedded ' into '\'' (close the quote,
            // add an escaped quote, reopen); null becomes ''. Example: it's becomes 'it'\''s'.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

    }

    #endregion
}
