/*
 * Returns the token of the first active InfluxDB authorization owned by the given user. It runs
 * the influx CLI's auth list with JSON output and deserializes the result into InfluxAuthModel
 * entries. Status and user name must match exactly, with case. A null or empty user name throws
 * ArgumentNullException, and finding no match throws InvalidOperationException.
 */
using Newtonsoft.Json;
using NLog;
using DraroVia.Common.Log;
using DraroVia.Utils;
using DraroVia.Utils.Linux.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MetricsStore.Utils.Influx
{
    public static class InfluxAuthHelper
    {
        private static readonly string GetAuthListCommand = "influx auth list --json";
        private static readonly string ActiveStatusValue = "active";
        private static readonly ILogger s_logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Gets InfluxDB API Token for specified userName.
        /// </summary>
        public static string GetInfluxAPIToken(string userName)
        {
            s_logger.DebugMethodStarted(nameof(GetInfluxAPIToken));

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }
            
            s_logger.Debug("Executing bash command. [command: '{0}']", GetAuthListCommand);

            var result = ShellHelper.ExecuteBashCommand(GetAuthListCommand).Output;

            s_logger.Debug("InfluxDB auth list has been successfully retrieved.");

            var authModels = JsonConvert.DeserializeObject<List<InfluxAuthModel>>(result);

            // The constant is the receiver, so an entry with a null status compares false instead
            // of throwing; when several entries match, the first in the CLI's output order wins.
            var activeAuthModel = authModels.FirstOrDefault(auth => ActiveStatusValue.Equals(auth.Status) && userName.Equals(auth.UserName));

            if (activeAuthModel == null)
            {
                throw new InvalidOperationException($"Could not find active influxDB auth for provided userName! [userName: '{userName}']");
            }

            s_logger.DebugMethodFinished(nameof(GetInfluxAPIToken));

            return activeAuthModel.Token;
        }
    }
}
