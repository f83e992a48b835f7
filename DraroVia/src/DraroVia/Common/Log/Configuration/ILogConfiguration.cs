using NLog;
using DraroVia.Common.Log.Configuration.Profile;
using System.Collections.Generic;

namespace DraroVia.Common.Log.Configuration
{

    /// <summary>
    /// Configuration groups plugin configurations and allow plugins to control their own settings.
    /// </summary>
    public interface ILogConfiguration
    {
        /// <summary>
        /// Gets or sets application base log level.
        /// </summary>
        LogLevel AppLogLevel { get; set; }

        /// <summary>
        /// Gets or sets the name of the log file.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Set to <langword>true</langword> if logging of ASP.NET web host should be disabled.
        /// </summary>
        bool DisableWebHostLogging { get; set; }

        /// <summary>
        /// Set to <langword>true</langword> to disable log output to console.
        /// </summary>
        bool DisableConsoleOutput { get; set; }

        /// <summary>
        /// Gets all log rotate options configured in <see cref="LogConfiguration"/>.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> LogRotateOptions { get; }

        /// <summary>
        /// Gets profiles configured in <see cref="LogConfiguration"/>.
        /// </summary>
        IEnumerable<ILogProfile> Profiles { get; }

        /// <summary>
        /// Gets profile configurations configured in <see cref="LogConfiguration"/>.
        /// </summary>
        IEnumerable<ILogProfileConfiguration> ProfilesConfiguration { get; }

        /// <summary>
        /// Adds or overwrites log rotate option.
        /// </summary>
        void SetLogRotateOption(string option, string value);

        /// <summary>
        /// Adds or overwrites log rotate options.
        /// </summary>
        void SetLogRotateOptions(IEnumerable<KeyValuePair<string, string>> options);

        /// <summary>
        /// Adds or overwrites profile configuration value.
        /// </summary>
        void SetProfileConfiguration(string name, LogLevel logLevel);

        /// <summary>
        /// Adds or overwrites profile configuration values.
        /// </summary>
        void SetProfilesConfiguration(IEnumerable<KeyValuePair<string, LogLevel>> logProfileConfigs);

        /// <summary>
        /// Adds profile.
        /// </summary>
        void RegisterProfile(ILogProfile profile);

        /// <summary>
        /// Adds profiles.
        /// </summary>
        void RegisterProfiles(IEnumerable<ILogProfile> profiles);
    }

}
