/*
 * Reads the interval for cleaning stale sign-in data from the configuration's Auth section. It
 * reads the value once, in the constructor, and exposes it as a TimeSpan.
 */
using System;

using Microsoft.Extensions.Configuration;

namespace SignInManagement
{
    internal class AuthCleaningConfigProvider
    {
        /// <summary>
        /// 1440 minutes is one day. This default applies when the setting is missing or is not an
        /// integer.
        /// </summary>
        private const int DefaultCleanIntervalMinutes = 1440;

        #region Fields

        private readonly IConfigurationRoot _config;

        #endregion Fields

        public TimeSpan CleanUnusedSessionsInterval { get; set; }

        public AuthCleaningConfigProvider(IConfigurationRoot config)
        {
            _config = config;
            ReadConfig();
        }

        #region Methods

        private void ReadConfig()
        {
            // With the null-conditional calls, a null config or a missing section yields a null
            // value, which TryParse rejects. For example, "60" gives one hour.
            if (Int32.TryParse(_config?.GetSection("Auth")?.GetSection("CleaningUnusedSessionsIntervalInMinutes")?.Value,
                out int cleanUnusedSessionsIntervalInMinutes))
            {
                CleanUnusedSessionsInterval = TimeSpan.FromMinutes(cleanUnusedSessionsIntervalInMinutes);
            }
            else
            {
                CleanUnusedSessionsInterval = TimeSpan.FromMinutes(DefaultCleanIntervalMinutes);
            }
        }

        #endregion
    }
}
