/*
 * Writes a plain-text environment report into a caller's StringBuilder for the log header. Fill
 * runs a fixed list of sections; each writes a [Name] line followed by "Key: Value" lines. A
 * dashed delimiter line closes every section but the last, whose closing delimiter the caller
 * appends. A section that throws keeps the lines written so far, adds the exception's message and
 * stack trace, and does not stop later sections. The builder and delimiter are fields set by Fill,
 * so the other members work only during a Fill call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;

namespace DraroVia.Common.Log.Internal
{
    internal sealed class LogHeaderBuilder
    {
        /// <summary>
        /// Set by each Fill call and used by every section and property helper.
        /// </summary>
        private StringBuilder _sb;
        private string _delimiter;

        /// <summary>
        /// This order is the order in the header; only the final Network section is passed isLast:
        /// true.
        /// </summary>
        public void Fill(StringBuilder sb, string delimiter)
        {
            _sb = sb;
            _delimiter = delimiter;

            AddSectionSafe("Assembly", AddAssemblyInfo, isLast: false);
            AddSectionSafe("Environment", AddEnvironmentInfo, isLast: false);
            AddSectionSafe("Process", AddProcessInfo, isLast: false);
            AddSectionSafe("GC", AddGCInfo, isLast: false);
            AddSectionSafe("Culture", AddCultureInfo, isLast: false);
            AddSectionSafe("DateTime", AddDateTimeInfo, isLast: false);
            AddSectionSafe("Network", AddNetworkInfo, isLast: true);
        }

        /// <summary>
        /// Errors are caught per section, so a failing source of information costs only that
        /// section.
        /// </summary>
        private void AddSectionSafe(string name, Action fillInfo, bool isLast = false)
        {
            StartSection(name);

            try
            {
                fillInfo();
            }
            catch (Exception exc)
            {
                AddError(exc);
            }

            if (isLast == false)
            {
                EndSection();
            }
        }

        private void AddAssemblyInfo()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // A null entry assembly throws here, and AddSectionSafe records the error in place of
            // the rest of the section.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(entryAssembly.Location);

            AddProperty("FullName", entryAssembly.FullName);
            AddProperty("Version", entryAssembly.GetName().Version);
            AddProperty("FileVersion", fvi.FileVersion);
            AddProperty("ProductVersion", fvi.ProductVersion);
            AddProperty("Location", entryAssembly.Location);
            // Fixed text, not read from the assembly.
            AddProperty("Build", "RELEASE");
        }

        private void AddEnvironmentInfo()
        {
            AddProperty("UserName", Environment.UserName);
            AddProperty("UserDomainName", Environment.UserDomainName);
            AddProperty("MachineName", Environment.MachineName);
            AddProperty("CurrentDirectory", Environment.CurrentDirectory);
            AddProperty("SystemDirectory", Environment.SystemDirectory);
            AddProperty("Version", Environment.Version);
            AddProperty("OSVersion", Environment.OSVersion);
            AddProperty("Is64BitProcess", Environment.Is64BitProcess);
            AddProperty("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem);
            AddProperty("ProcessorCount", Environment.ProcessorCount);
            AddProperty("OSArchitecture", RuntimeInformation.OSArchitecture);            
            AddProperty("ProcessArchitecture", RuntimeInformation.ProcessArchitecture);
            // The first command-line element, the program itself, is skipped.
            AddProperty("CommandLineArgs", CollectionToString(Environment.GetCommandLineArgs().Skip(1)));
        }

        private void AddProcessInfo()
        {
            using Process proc = Process.GetCurrentProcess();
            
            AddProperty("Id", proc.Id);
            AddProperty("SessionId", proc.SessionId);
            AddProperty("StartTime", proc.StartTime.ToString("O"));
        }

        private void AddGCInfo()
        {
            AddProperty("IsServerGC", GCSettings.IsServerGC);
            AddProperty("GCLatencyMode", GCSettings.LatencyMode);
            AddProperty("GCLargeObjectHeapCompactionMode", GCSettings.LargeObjectHeapCompactionMode);
        }

        private void AddCultureInfo()
        {
            AddProperty("CurrentCulture", CultureInfo.CurrentCulture);
            AddProperty("CurrentUICulture", CultureInfo.CurrentUICulture);
        }

        private void AddDateTimeInfo()
        {
            AddProperty("Now", DateTime.Now.ToString("O"));
            AddProperty("UtcNow", DateTime.UtcNow.ToString("O"));
            AddProperty("IsDaylightSavingTime", DateTime.Now.IsDaylightSavingTime());
            AddProperty("LocalTimeZone", TimeZoneInfo.Local);
            AddProperty("BaseUtcOffset", TimeZoneInfo.Local.BaseUtcOffset);
        }

        private void AddNetworkInfo()
        {
            int id = 1;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Loopback interfaces are left out of both the count and the per-interface list.
            NetworkInterface[] networkInterfaces = NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToArray();

            AddProperty("HostName", ipProperties.HostName);
            AddProperty("DomainName", ipProperties.DomainName);
            AddProperty("NetBiosNodeType", ipProperties.NodeType);
            AddProperty("NetworkInterfacesCount", networkInterfaces.Length);

            foreach (NetworkInterface ni in networkInterfaces)
            {
                // Interfaces are numbered from 1 as nested sections with no delimiter between
                // them; each has its own error handling, so one failing interface does not hide
                // the rest.
                StartSection($"NetworkInterfaces.{id++}");

                try
                {
                    AddNetworkInterfaceInfo(ni);
                }
                catch (Exception exc)
                {
                    AddError(exc);
                }
            }
        }

        private void AddNetworkInterfaceInfo(NetworkInterface ni)
        {
            AddProperty("Id", ni.Id);
            AddProperty("Name", ni.Name);
            AddProperty("Description", ni.Description);
            AddProperty("OperationalStatus", ni.OperationalStatus);
            AddProperty("NetworkInterfaceType", ni.NetworkInterfaceType);
            AddProperty("Speed", ni.Speed);
            AddProperty("SupportsMulticast", ni.SupportsMulticast);
            AddProperty("PhysicalAddress", ni.GetPhysicalAddress());

            IPInterfaceProperties ipProperties = ni.GetIPProperties();
            AddProperty("UnicastAddresses", CollectionToString(ipProperties.UnicastAddresses.Select(i => i.Address)));
            AddProperty("GatewayAddresses", CollectionToString(ipProperties.GatewayAddresses.Select(i => i.Address)));
            AddProperty("DnsAddresses", CollectionToString(ipProperties.DnsAddresses));
        }

        private void AddLoggerInfo()
        {
        }

        /// <summary>
        /// Writes the exception's message and stack trace in place of the properties that were not
        /// written.
        /// </summary>
        private void AddError(Exception exc)
        {
            _sb.Append("Message:").AppendLine(exc.Message);
            _sb.AppendLine("StackTrace:").AppendLine(exc.StackTrace);
        }

        private void AppendLine() => _sb.AppendLine();

        private void AddSectionSeparator(bool newLine = true)
        {
            if (newLine)
            {
                _sb.AppendLine(_delimiter);
            }
            else
            {
                _sb.Append(_delimiter);
            }
        }

        /// <summary>
        /// Section titles are bracketed, for example [GC].
        /// </summary>
        private void StartSection(string name) => _sb.AppendLine($"[{name}]");

        private void EndSection() => AddSectionSeparator(newLine: true);

        /// <summary>
        /// Values are formatted by string interpolation, so a null value leaves the text after the
        /// colon empty.
        /// </summary>
        private void AddProperty(string k, object v) => _sb.AppendLine($"{k}: {v}");

        /// <summary>
        /// Quotes each item's text and joins the items with commas, for example items a and b give
        /// "a", "b"; an empty collection gives an empty string.
        /// </summary>
        private static string CollectionToString<T>(IEnumerable<T> collection)
        {
            return String.Join(", ", collection.Select(i => $"\"{i}\""));
        }
    }
}
