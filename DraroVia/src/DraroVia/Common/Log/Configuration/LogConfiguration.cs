/*
 * Holds logging settings in memory: the application level (Info unless one is given), a file name,
 * two disable switches, and lists of log rotate options, profiles and per-profile levels. Both
 * constructors call Init to create the lists, so every list-backed member depends on it. Rotate
 * options and profile levels are keyed by name: setting an existing key removes the old entry and
 * appends the new one, so each key appears once. Profiles are appended with no duplicate check.
 */
using NLog;
using DraroVia.Common.Log.Configuration.Profile;
using System.Collections.Generic;

namespace DraroVia.Common.Log.Configuration
{
    public class LogConfiguration : ILogConfiguration
    {
        private List<ILogProfile> _profiles;
        private List<KeyValuePair<string, string>> _logRotate;

        private List<ILogProfileConfiguration> _profileConfigs;

        /// <summary>
        /// Both switches start true, so web host logging and console output stay off unless set to
        /// false.
        /// </summary>
        public bool DisableWebHostLogging { get; set; } = true;

        public bool DisableConsoleOutput { get; set; } = true;

        public LogConfiguration()
        {
            AppLogLevel = LogLevel.Info;
            Init();
        }

        public LogConfiguration(LogLevel appLogLevel)
        {
            AppLogLevel = appLogLevel;
            Init();
        }

        private void Init()
        {
            _profiles = new List<ILogProfile>();
            _logRotate = new List<KeyValuePair<string, string>>();
            _profileConfigs = new List<ILogProfileConfiguration>();
        }

        public LogLevel AppLogLevel { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// These getters return the live lists, so later Set and Register calls show through them.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> LogRotateOptions => _logRotate;

        public IEnumerable<ILogProfile> Profiles => _profiles;

        public IEnumerable<ILogProfileConfiguration> ProfilesConfiguration => _profileConfigs;

        public void RegisterProfile(ILogProfile profile)
        {
            _profiles.Add(profile);
        }

        public void RegisterProfiles(IEnumerable<ILogProfile> profiles)
        {
            _profiles.AddRange(profiles);
        }

        public void SetLogRotateOption(string option, string value)
        {
            // Re-setting an option moves it to the end; e.g. setting A, B, then A again leaves B
            // then A.
            _logRotate.RemoveAll(item => item.Key == option);
            _logRotate.Add(new KeyValuePair<string, string>(option, value));
        }

        public void SetLogRotateOptions(IEnumerable<KeyValuePair<string, string>> options)
        {
            foreach (var item in options)
            {
                SetLogRotateOption(item.Key, item.Value);
            }
        }

        public void SetProfileConfiguration(string name, LogLevel logLevel)
        {
            _profileConfigs.RemoveAll(item => item.Name == name);
            _profileConfigs.Add(new LogProfileConfiguration(name, logLevel));
        }

        public void SetProfilesConfiguration(IEnumerable<KeyValuePair<string, LogLevel>> logProfileConfigs)
        {
            foreach (var item in logProfileConfigs)
            {
                SetProfileConfiguration(item.Key, item.Value);
            }
        }
    }

}
