/*
 * Log and exception message texts, grouped into nested classes by severity: Error, Warning, Debug
 * and Info. Every member is a const string, so its text is copied into each call site at compile
 * time. Numbered holes are filled by the caller in argument order. Plain {0} works with
 * string.Format, but string.Format rejects {@0} with a FormatException, so strings using that form
 * must go to a formatter that accepts it.
 */
namespace MetricsStore.Utils
{
    internal static class Messages
    {
        public class Error
        {
            /// <summary>
            /// The 0 to 4 range is only stated in this text, so it must be edited by hand if the
            /// accepted levels change.
            /// </summary>
            public const string InvalidLogLevel =
                "Invalid log level was provided! Acceptable range: from 0 to 4.";

            //MachineUuid
            public const string MachineUuidFileNotFound =
                "Machine UUID file '{0}' not found.";
            /// <summary>
            /// Takes the file path as its single argument, like the not-found message above.
            /// </summary>
            public const string MachineUuidFileEmpty =
                "Machine UUID file '{0}' is empty.";

            public const string CouldNotParseInputMemorySize =
                "Could not parse input memory size! [input: '{0}']";
            public const string UnrecognizedMemoryUnit =
                "Unrecognized memory unit! [input: '{0}']";
            public const string CouldNotParseMemoryValueToNumber =
                "Unrecognized memory value - could not parse to a number! [value: '{0}']";

            /// <summary>
            /// Has no placeholder, so it takes no format arguments and carries no details of the
            /// failing input.
            /// </summary>
            public const string FailedToConvertMemorySizeToBytes =
                "Failed to convert memory size value to bytes!";

            public const string CouldNotFindAuthForUser = "Could not find active influxDB auth for provided userName! [userName: '{0}']";
            /// <summary>
            /// The whole command output is placed between quotes, so long or multi-line output
            /// appears in full.
            /// </summary>
            public const string FailedToParseJsonStatus = "Failed to parse JsonStatus! [commandOutput: '{0}']";

            public const string MFAIsAlreadyConfigured =
                "MFA is already set as 'configured' in management.conf! Aborting initialization.";

            //CommandExecutor
            public const string FailedGoogleAuthInit =
                "Failed to initiate Google Authenticator secret key!";

            /// <summary>
            /// Takes the name of the field that could not be read.
            /// </summary>
            public const string FailedParseGoogleAuthOutput =
                "Failed to parse a field from Google Authenticator output! [fieldName: '{0}']";

            //UsersProvider
            public const string UserNotFound =
                "User not found! [username: '{0}']";

            //Program
            public const string UnhandledException =
                "Application has encountered an unhandled exception! [isTerminating: '{0}']";

            /// <summary>
            /// Takes two arguments in order: the terminating flag, then the raw exception object
            /// that could not be cast.
            /// </summary>
            public const string UnhandledExceptionFailedToCast =
                "Application has encountered an unhandled exception and was unable to cast ExceptionObject to Exception type! [isTerminating: '{@0}', exceptionObject: '{@1}']";

            /// <summary>
            /// Takes only the terminating flag as its argument.
            /// </summary>
            public const string UnhandledExceptionFailedToLog =
                "Application has encountered an unhandled exception and failed to log it! [isTerminating: '{0}']";
        }

        public class Warning
        {
            public const string LogLevelMissingFromAppsettings =
                "appsettings.json is invalid: Log.LogLevel property is missing! Log level left unchanged.";
            public const string CouldNotFindEnabledAdapterForNode =
                "Could not find enabled management adapter for node! [nodeId: '{0}'].";
            /// <summary>
            /// Uses the same three arguments in the same order as AdapterPingSuccess below, so one
            /// argument list serves both outcomes.
            /// </summary>
            public const string AdapterPingFail =
                "Management adapter is down! [nodeId: '{0}', adapterId: '{1}', adapterIp: '{2}']";
        }

        public class Debug
        {
            public const string AdapterPingSuccess =
                "Management adapter is up! It will be used for communication with given node. [nodeId: '{0}', adapterId: '{1}', adapterIp: '{2}']";

            public const string InfluxAPITokenRetrieved =
                "InfluxDB API token has been successfully retrieved using influx CLI.";

            public const string InfluxAuthListRetrieved =
                "InfluxDB auth list has been successfully retrieved.";

            /// <summary>
            /// The command text is inserted as is, so everything in the command string shows up in
            /// the log.
            /// </summary>
            public const string ExecutingBashCommand =
                "Executing bash command. [command: '{0}']";

            //CommandExecutor
            public const string GoogleAuthenticatorInitOutput =
                "Google Authenticator has been run.";

            public const string GoogleAuthenticatorInitSuccess =
                "Google Authenticator output has been parsed.";

            //TokenManager
            public const string GetOneTimePasswordStarted =
                "GetOneTimePassword started. [username: '{0}']";

            public const string GetOneTimePasswordFinished =
                "GetOneTimePassword finished successfully. [username: '{0}']";
            
            //EventOccurrenceManager
            public const string RegisteredEventOccurrence = 
                "Event occurrence registered. [eventKey: '{@0}', eventOccurrencesEntry: '{@1}']";
            
            public const string RegisteredEventResetOccurrence = 
                "Event reset occurrence registered. [eventKey: '{@0}', eventOccurrencesEntry: '{@1}']";
            
            /// <summary>
            /// The argument order is reversed from the messages above: timestamp first, then event
            /// key, so arguments copied between these calls land in the wrong holes.
            /// </summary>
            public const string RegisteredFirstOccurrence = 
                "First occurrence of event has been registered. [firstOccurrenceTs: '{@0}', eventKey: '{@1}']";

            public const string RegisteredFirstResetOccurrence = 
                "First occurrence of event reset has been registered. [firstOccurrenceTs: '{@0}', eventKey: '{@1}']";

            /// <summary>
            /// Three arguments: the current count, the threshold, then the event key; the reset
            /// variant below uses the same order.
            /// </summary>
            public const string OccurrencesReachedTriggerCount =
                "Number of registered occurrences has reached the trigger count. [numberOfOccurrences: '{@0}', numberToTrigger: '{@1}', eventKey: '{@2}']";

            public const string OccurrencesReachedResetCount =
                "Number of registered reset occurrences has reached the trigger count. [numberOfOccurrences: '{@0}', numberToReset: '{@1}', eventKey: '{@2}']";

            /// <summary>
            /// Both reset messages take just the event key.
            /// </summary>
            public const string EventOccurrencesReset =
                "Event occurrences to trigger has been reset to 0. [eventKey: '{@0}']";
            
            public const string EventOccurrencesToResetReset =
                "Event occurrences to reset has been reset to 0. [eventKey: '{@0}']";
            
        }

        public class Info
        {
            /// <summary>
            /// Four arguments in order: common trigger count, per-event trigger setting, common
            /// reset count, per-event reset setting.
            /// </summary>
            public const string EventOccurrenceManagerInitialized =
                "EventOccurrenceManager has been initialized. [occurrenceToTriggerCommon: '{@0}', occurrenceToTriggerPerEvent: '{@1}', occurrenceToResetCommon: '{@2}', occurrenceToResetPerEvent: '{@3}']";

        }

    }
}
