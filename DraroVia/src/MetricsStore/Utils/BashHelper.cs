/*
 * Queries Linux host state by running shell commands through ShellHelper and parsing their text
 * output: last time-sync time, system uptime, systemd service state and whether a user exists. The
 * methods share no state beyond the logger. GetLastNtpSyncTime, GetSystemUptime and
 * CheckServiceIsActiveSafe catch failures and return null, TimeSpan.Zero or false, so a caller
 * cannot tell a failed read from a real zero or inactive result. CheckServiceIsActive and
 * ValidateUserExists let exceptions from ShellHelper reach the caller.
 */
using System;
using System.Globalization;
using System.Text;
using NLog;
using DraroVia.Common.Log;
using DraroVia.Utils;

namespace MetricsStore.Utils;

public static class BashHelper
{
    private static readonly Logger s_logger = PlatformLogManager.GetDefaultLogger();

    private const string SystemdFailedStatus = "failed";
    private const string SystemdActiveStatus = "active";

    /// <summary>
    /// date -r prints the modification time of the timesync clock file, and +%s formats it as Unix
    /// epoch seconds, which the method parses as a long.
    /// </summary>
    private const string GetLastNtpSyncTimeCmd = "date -r /var/lib/systemd/timesync/clock +%s";

    public static long? GetLastNtpSyncTime()
    {
        try
        {
            s_logger.DebugMethodStarted(nameof(GetLastNtpSyncTime));
            string output = ShellHelper.ExecuteBashCommand(GetLastNtpSyncTimeCmd).Output;
            // The default integer style allows surrounding whitespace such as a trailing newline;
            // empty output or any other text logs a warning and gives null.
            if (!long.TryParse(output, out long timestamp))
            {
                s_logger.Warn("Failed to get last NTP sync time [cmd: '{0}', output: '{1}']", GetLastNtpSyncTimeCmd, output);
                return null;
            }

            s_logger.Debug("GetLastNtpSyncTime finished [time: '{0}']", timestamp);
            return timestamp;
        }
        catch (Exception e)
        {
            s_logger.Error(e, "Failed to get last NTP sync time");
            return null;
        }
    }

    public static TimeSpan GetSystemUptime()
    {
        try
        {
            s_logger.Debug("GetSystemUptime started. Executing 'cat /proc/uptime' command");
            string bashOutput = ShellHelper.ExecuteBashCommand("cat /proc/uptime").Output;
            // /proc/uptime holds two space-separated second counts, and the first is uptime. The
            // invariant culture keeps the dot as the decimal separator, so "12345.67 40000.00"
            // gives 3 hours, 25 minutes and 45.67 seconds.
            var uptimeSpan = TimeSpan.FromSeconds(double.Parse(bashOutput.Split()[0], CultureInfo.InvariantCulture));
            s_logger.Debug("GetSystemUptime finished [time: '{0}']", uptimeSpan);
            return uptimeSpan;
        }
        catch (Exception e)
        {
            s_logger.Error(e, "Failed to get or parse uptime");
            return TimeSpan.Zero;
        }
    }

    public static string GetSystemUptimePretty()
    {
        // GetSystemUptime also returns zero when the read fails, so a failure and a real zero both
        // produce "0 minutes".
        TimeSpan uptime = GetSystemUptime();
        if (uptime == TimeSpan.Zero)
            return "0 minutes";

        var sb = new StringBuilder("System uptime ", 128);
        // Only days and hours are written, and minutes and seconds are dropped. For example, 90061
        // seconds is 1 day, 1 hour and 1 minute, which gives "System uptime 1 day, 1 hour".
        if (uptime.Days > 0)
            sb.AppendFormat("{0} day{1}, ", uptime.Days, uptime.Days > 1 ? "s" : "");

        if (uptime.Hours > 0)
            sb.AppendFormat("{0} hour{1}", uptime.Hours, uptime.Hours > 1 ? "s" : "");

        if (sb.Length == 0)
            return "0 minutes";

        return sb.TrimEnd().ToString();
    }

    public static bool CheckServiceIsActive(string serviceName, ILogger logger = null)
    {
        logger ??= s_logger;

        logger.Debug("Executing bash command started [cmd: 'systemctl is-active {0}']", serviceName);

        // systemctl is-active exits non-zero for any state other than active, so exit-code
        // checking is turned off and only the state word on stdout is inspected.
        string bashOutput = ShellHelper.CreateCommand("systemctl")
            .AddArguments("is-active", serviceName)
            .SetCheckExitCode(false)
            .Execute()
            .Output
            .Trim();

        logger.Debug("Executing bash command finished [output: '{0}']", bashOutput);
        // Only the exact word "active" returns true; "activating", "inactive", "failed" or empty
        // output all give false.
        return bashOutput != SystemdFailedStatus && bashOutput == SystemdActiveStatus;
    }

    public static bool CheckServiceIsActiveSafe(string serviceName, ILogger logger = null)
    {
        logger ??= s_logger;

        try
        {
            // Any exception from running the command is logged on the chosen logger and reported
            // as not active.
            return CheckServiceIsActive(serviceName, logger);
        }
        catch (Exception e)
        {
            logger.ErrorMethodFailed(e, nameof(CheckServiceIsActiveSafe));
            return false;
        }
    }

    public static bool ValidateUserExists(string username)
    {
        // id -u exits with 0 only for a known user; exit-code checking is turned off and only
        // ExitCode is compared.
        return ShellHelper.CreateCommand("id -u", username)
            .SetCheckExitCode(false)
            .Execute()
            .ExitCode == 0;
    }
}
