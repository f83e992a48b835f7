/*
 * Keyed store of platform parameters built on the Manager base, whose Items and AddItem it uses,
 * together with the application configuration root. Initialize builds that configuration once,
 * from an optional appsettings.json and, when the data is a string array, from command-line
 * arguments; later calls return early. Parameters are either set directly, replacing any entry
 * with the same name, or imported from parsed arguments through AddItem.
 */
using System;
using System.Collections.Concurrent;

using Microsoft.Extensions.Configuration;
using System.IO;
using DraroVia.Utils; 
using DraroVia.Common.Configuration;

namespace DraroVia.Core.Environment
{
    public class PlatformParametersRepository : Manager<PlatformParametersRepository, IPlatformParameter>, IPlatformParameters
    {
        #region Properties

        IConfigurationRoot _appConfiguration = null;
        private bool _initialized = false;
        
        #endregion Properties

        #region Overrides

        public override void Initialize(object data = null)
        {
            if(_initialized)
            {
                return;
            }

            // GetDirectoryName on a base directory ending in a separator, such as "C:\app\", gives
            // "C:\app", so appsettings.json is looked for in the base directory itself; a missing
            // file is allowed.
            IConfigurationBuilder builder = new ConfigurationBuilder()
                                       .SetBasePath(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory))
                                       .AddJsonFile("appsettings.json", optional: true);
            // Added after the JSON file, so command-line values override JSON values with the same
            // key.
            if (data is string[] args)
                builder.AddCommandLine(args);

            _appConfiguration = builder.Build();

            _initialized = true;
        }

        #endregion

        #region IPlatformParameters

        public bool Exists(string paramName)
        {
            return Items.ContainsKey(paramName);
        }

        public bool TryGetParamValue(string paramName, out string paramValue)
        {
            paramValue = null;
            IPlatformParameter parameter;
            if(!Items.TryGetValue(paramName, out parameter))
            {
                return false;
            }

            // A parameter that exists but has a null value returns true with a null paramValue.
            paramValue = parameter?.Value;

            return true;
        }

        public void SetParamValue(string paramName, string paramValue)
        {
            // The indexer replaces any existing entry, unlike ImportCommandLineArguments, which
            // goes through AddItem.
            Items[paramName] = new PlatformParameter(paramName, paramValue);
        }

        public IConfigurationRoot AppConfig => _appConfiguration;
        #endregion

        public void ImportCommandLineArguments(string[] args)
        {
            // Null and empty arrays are both ignored.
            if((args?.Length ?? 0) == 0)
            {
                return;
            }

            var dict = CommandLineParser.Parse(args);
            foreach(var item in dict)
            {                
                // Keys that AddItem rejects are skipped and the loop carries on with the remaining
                // arguments.
                if(!AddItem(item.Key, new PlatformParameter(item.Key, item.Value)))
                {
                    continue;
                }
            }
        }
    }
}
