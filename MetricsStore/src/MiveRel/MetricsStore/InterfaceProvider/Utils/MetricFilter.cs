/*
 * Rejects incoming Telegraf metrics that are null, have an unknown type, or report a host name
 * other than this machine's. Each rejection is logged at warning level together with the reason
 * and the metric.
 */
using System.Net;
using NLog;

using DraroVia.Common.Log;

using MiveRel.MetricsStore.InterfaceProvider.Models;
using MiveRel.MetricsStore.Performance.Client.DTO;

namespace MiveRel.MetricsStore.InterfaceProvider.Utils
{
    internal sealed class MetricFilter
    {
        private enum ValidationResult
        {
            Success,
            UnknownType,
            HostNameNotMatch,
            MissingWwn,
            WwnIsNullOrEmpty,
            DiskNotRegistered,
            MetricIsNull
        }

        private readonly string _hostName;

        private readonly Logger _logger = PlatformLogManager.GetDefaultLogger();

        public MetricFilter()
        {
            _logger.DebugInitializationStarted();

            // Read once, so a host rename after construction is not seen by this instance.
            _hostName = Dns.GetHostName();

            _logger.DebugContext().Bind("HostName", _hostName).LogInitializationFinished();
        }

        /// <summary>
        /// Returns true when the metric should be discarded. The reason is only logged, never
        /// returned to the caller.
        /// </summary>
        public bool IsInvalid(TelegrafMetric metric)
        {
            var result = Validate(metric);
            if (result == ValidationResult.Success)
            {
                return false;
            }

            if (_logger.IsWarnEnabled)
            {
                // The metric is passed as a structured "@Metric" value, so the logger can
                // serialize its contents next to the reason.
                _logger.WarnContext("Metric has been discarded.")
                    .Bind("Reason", "@Metric", result.ToString(), metric)
                    .Log();
            }

            return true;
        }

        private ValidationResult Validate(TelegrafMetric metric)
        {
            if (metric == null)
            {
                return ValidationResult.MetricIsNull;
            }

            if (metric.Type == TelegrafMetricType.Unknown)
            {
                return ValidationResult.UnknownType;
            }

            // String != compares ordinally and is case-sensitive, so "node1" from Telegraf does
            // not match a local name of "NODE1".
            if (metric.HostName != _hostName)
            {
                return ValidationResult.HostNameNotMatch;
            }

            return ValidationResult.Success;
        }
    }
}
