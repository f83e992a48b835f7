using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Configuration;
using MetricsStore.Utils.Rest;
using DraroVia.Common;

namespace MiveRel.MetricsStore.InterfaceProvider.Utils.Configuration
{
    /// <summary> Helper class to work with appsettings.json </summary>
    internal sealed class ConfigManager
    {
        /// <summary>
        /// Assigned only by Initialize; calling GetItem or GetConfigItem earlier passes a null root
        /// and throws.
        /// </summary>
        private static IConfigurationRoot s_confRoot;
        public static ConfigItem<WebHostOptions> WebHost { get; private set; }

        /// <summary>
        /// Get <see cref="IConfigurationSection"/> and deserialize data into non abstract type T with default constructor.
        /// </summary>
        /// <param name="path"> Path to configuration section. </param>
        /// <typeparam name="T"> Type to bind configuration section. </typeparam>
        /// <returns> <see cref="T"/> object. </returns>
        /// <exception cref="ArgumentException">Config settings [<paramref name="path"/>] not found.</exception>
        public static ConfigItem<T> GetConfigItem<T>(string path, bool throwIfNotExist = true)
            where T : class, new()
        {
            // The section's existence is checked now, but binding to T is deferred until the first
            // Value access.
            return new ConfigItem<T>(s_confRoot, path, throwIfNotExist);
        }

        /// <summary>
        /// Get <see cref="IConfigurationSection"/> and deserialize data into specified type <see cref="T"/> where <see cref="T"/> is class.
        /// <see cref="T"/> must have a default constructor.
        /// </summary>
        /// <typeparam name="T">Public <see langword="class"/> with public default constructor.</typeparam>
        /// <param name="path">A path of <see cref="IConfigurationSection"/>.</param>
        /// <param name="throwIfNotExist">State to enable <see cref="IConfigurationSection"/> check. If true - exception.</param>
        /// <returns>Object of type <see cref="T"/> or null if section doesn't exist.</returns>
        public static T GetItem<T>(string path, bool throwIfNotExist = true)
            where T : class
        {
            // The binder returns null for a missing section, so with throwIfNotExist false the
            // caller receives null.
            var itemSection = s_confRoot.GetSection(path).Get<T>();

            if (itemSection == null && throwIfNotExist)
                ThrowConfigSettingsNotFound(path);

            return itemSection;
        }

        public static void Initialize(IPlatform platform)
        {
            var confRoot = platform.Parameters.AppConfig;

            s_confRoot = confRoot;
            // The WebHost section is optional; when it is absent, Value yields a
            // default-constructed WebHostOptions.
            WebHost = new ConfigItem<WebHostOptions>(confRoot, "MetricsStoreInterfaceProvider:WebHost", false);
        }

        /// <summary>
        /// Lets nullable analysis treat code after a call to this method as unreachable.
        /// </summary>
        [DoesNotReturn]
        private static void ThrowConfigSettingsNotFound(string path)
        {
            throw new ArgumentException("Configuration settings '" + path + "' not found.");
        }

        /// <summary>
        /// Object that represents configuration data from appsettings.json.
        /// </summary>
        internal sealed class ConfigItem<T>
            where T : class, new()
        {
            private readonly IConfigurationSection _config;
            private readonly Lazy<T> _item;

            /// <summary>
            /// Return object from appsettings.json
            /// </summary>
            public T Value => _item.Value;

            /// <summary>
            /// True if the configuration section exists.
            /// </summary>
            public bool Exists => _config.Exists();

            /// <summary>
            /// Create object that obtain configuration data from appsettings.json
            /// </summary>
            /// <param name="confRoot">Appsettings.json root.</param>
            /// <param name="path">Path to configuration section of class <see cref="T"/>, in this case appsettings.json.</param>
            /// <param name="throwIfNotExist">Exception of type <see cref="ArgumentException"/> true if configuration settings undefined.</param>
            /// <exception cref="ArgumentException">Configuration settings path don't exists in appsettings.json.
            /// Throws only if <see cref="throwIfNotExist"/> true.</exception>
            /// <exception cref="ArgumentNullException"><see cref="confRoot"/> is null.</exception>
            public ConfigItem(IConfigurationRoot confRoot, string path, bool throwIfNotExist = true)
            {
                // GetSection returns an empty section for a missing path rather than null, so ??
                // only catches a null confRoot.
                var section = confRoot?.GetSection(path) ?? throw new ArgumentNullException(nameof(confRoot));

                _config = section;

                if (throwIfNotExist && !_config.Exists())
                    ThrowConfigSettingsNotFound(_config.Path);

                // Lazy in its default thread-safe mode binds once; an exception thrown while
                // binding is cached and rethrown on every Value access.
                _item = new Lazy<T>(GetItemFromConfig);
            }

            /// <summary>
            /// Get settings data from appsettings.json and create <see cref="Value"/> property.
            /// </summary>
            private T GetItemFromConfig()
            {
                // A section added or removed after construction is observed here only if Value has
                // not been read yet.
                if (!_config.Exists())
                    return new T();

                return _config.Get<T>();
            }

            /// <summary>
            /// Get configuration settings path.
            /// </summary>
            /// <returns>Configuration settings path.</returns>
            public override string ToString()
            {
                return _config.Path;
            }
        }
    }
}
