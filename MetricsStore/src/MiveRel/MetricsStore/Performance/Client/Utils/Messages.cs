/*
 * Keeps the metrics store client's error and info texts as constants in two nested groups.
 * Placeholders are positional. The Info group also uses message-template hints: {@n} destructures
 * an object and {$n} logs its string form, and string.Format cannot parse either.
 */
namespace MiveRel.MetricsStore.Performance.Client.Utils
{
    internal static class Messages
    {
        #region Error messages
        internal static class Error
        {
            /// <summary>
            /// {0} is the name of the thing checked; FailedToInitialize adds the reason as {1}.
            /// </summary>
            public const string NotInitialized = "{0} is not initialized";
            public const string FailedToInitialize = "Failed to initialize {0}. Reason: {1}";
            public const string ParameterNotValid = "Parameter '{0}' can not be null or empty";
            public const string FailedToSaveMetrics = "Failed to save metrics";
            public const string FailedToGetMetrics = "Failed to get metrics";
            public const string FailedToGetMetricsFromHost = "Failed to get metrics from host. [destinationNodeUid: '{0}']";

            public const string SavingNotSupportedByRemoteStore = "Remote Metrics Store does not support saving metrics!";
            public const string FailedToInitializeInfluxDbStore = "Failed to initialize InfluxDB store: could not connect to InfluxDB!";
            public const string FailedToConfigureTraceListener = "Failed to configure trace listener for InfluxDB Client!";
            /// <summary>
            /// Takes two arguments: the remaining attempt count, then the wait before the next
            /// attempt.
            /// </summary>
            public const string FailedToConnectInfluxDB = "Failed to establish a connection to the InfluxDB [attemptsLeft: '{0}', nextAttemptIn: '{1}']";

            public const string UnsupportedFieldTypeProvided = "Failed to save metric to DB: unsupported field type! [fieldType: '{0}', fieldName: '{1}']";

            /// <summary>
            /// Texts for the three date-range rules: start and finish must each be at least 0, and
            /// finish must not come before start.
            /// </summary>
            public const string InvalidStartDate = "Start date cannot be less than 0";
            public const string InvalidFinishDate = "Finish date cannot be less than 0";
            public const string FinishDateLessStartDate = "Finish date cannot be less than start date";

            public const string InvalidTableName = "Table name is invalid: {0}.";

            /// <summary>
            /// States the rule that sampling may only downsample.
            /// </summary>
            public const string InvalidSamplingParams = "Sampling range or/and sampling factor is invalid. Upsampling not supported.";
        }
        #endregion Error messages

        #region Info messages
        internal static class Info
        {
            public const string InitializeStarted = "Initialization started [{@0}]";
            public const string InitializedSuccessfully = "{0} was initialized successfully!";
            public const string BeginRemoteGetMetrics = "Begin GetMetrics by Remote Metrics Store. [type: '{$0}', request: '{@1}']";
            public const string EndRemoteGetMetrics = "End GetMetrics by Remote Metrics Store. Number of returned metrics: {0}";

            public const string BeginGetMetricsFromHost = "Begin GetMetricsFromHost. [HostIP: '{$0}', DestinationNodeUid: '{1}', Request: '{@2}']";
            public const string EndGetMetricsFromHost = "End GetMetricsFromHost. Number of returned metrics: {0}";
        }
        #endregion Info messages
    }
}
