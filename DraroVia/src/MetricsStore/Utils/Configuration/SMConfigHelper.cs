/*
 * Reads the machine identity and the management certificate paths from files under SMConfigPaths,
 * and updates the log level in the appsettings.json in the application base directory. The UUID
 * read throws when its file is missing or blank. The management read falls back to default
 * certificate paths in the Certificates folder of the base directory. SetLogLevel rewrites the
 * whole file with indentation, and when Log.LogLevel is absent it changes nothing and logs a
 * warning.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraroVia.Common.Log;

namespace MetricsStore.Utils.Configuration
{
    /// <summary>
    /// Reads the machine files in <see cref="SMConfigPaths.Root"/> and writes the service settings (appsettings.json)
    /// </summary>
    public static class SMConfigHelper
    {
        private const string AppSettingsFileName = "appsettings.json";
        /// <summary>
        /// Dotted path for JObject.SelectToken: the LogLevel property inside the Log object.
        /// </summary>
        private const string LogLevelPath = "Log.LogLevel";

        private static readonly NLog.Logger _logger = PlatformLogManager.GetDefaultLogger();

        public static string GetMachineUuid()
        {
            if (!File.Exists(SMConfigPaths.MachineUuid))
                throw new FileNotFoundException(string.Format(Messages.Error.MachineUuidFileNotFound, SMConfigPaths.MachineUuid), SMConfigPaths.MachineUuid);

            // Trimmed, so a trailing newline is dropped and a file of only white space counts as
            // empty below.
            string machineUuid = File.ReadAllText(SMConfigPaths.MachineUuid).Trim();
            if (machineUuid.Length == 0)
                throw new InvalidOperationException(string.Format(Messages.Error.MachineUuidFileEmpty, SMConfigPaths.MachineUuid));

            return machineUuid;
        }

        /// <summary>
        /// Reads the certificate paths (JSON) from <see cref="SMConfigPaths.Management"/>; paths missing there point into the service's Certificates folder
        /// </summary>
        public static ManagementConfig GetManagementConfig()
        {
            if (!File.Exists(SMConfigPaths.Management))
                return new ManagementConfig();

            // A null result, e.g. from a file holding only "null", falls back to the defaults;
            // properties absent from the JSON keep their initializer paths.
            return JsonConvert.DeserializeObject<ManagementConfig>(File.ReadAllText(SMConfigPaths.Management)) ?? new ManagementConfig();
        }

        /// <summary>
        /// Writes the log level (NLog ordinal 0 = Trace .. 4 = Error) as Log.LogLevel into appsettings.json
        /// </summary>
        public static void SetLogLevel(int logLevel)
        {
            if (logLevel < 0 || logLevel > 4)
                throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, Messages.Error.InvalidLogLevel);

            string path = Path.Combine(AppContext.BaseDirectory, AppSettingsFileName);
            JObject settings = JObject.Parse(File.ReadAllText(path));

            // Only a scalar value is replaced; a missing key or a non-value token such as an
            // object leaves the file untouched.
            if (settings.SelectToken(LogLevelPath) is not JValue level)
            {
                _logger.Warn(Messages.Warning.LogLevelMissingFromAppsettings);
                return;
            }

            // Stores the name of the level, e.g. 2 becomes "Info".
            level.Value = NLog.LogLevel.FromOrdinal(logLevel).Name;
            File.WriteAllText(path, settings.ToString(Formatting.Indented));
        }
    }

    public class ManagementConfig
    {
        private static readonly string CertificatesFolder = Path.Combine(AppContext.BaseDirectory, "Certificates");

        public string HttpsCertPath { get; set; } = Path.Combine(CertificatesFolder, "host.crt");

        public string HttpsPrivateKeyPath { get; set; } = Path.Combine(CertificatesFolder, "host.key");

        public string CARootCertPath { get; set; } = Path.Combine(CertificatesFolder, "certAuthority.crt");

        public string CARootPrivateKeyPath { get; set; } = Path.Combine(CertificatesFolder, "certAuthority.key");
    }
}
