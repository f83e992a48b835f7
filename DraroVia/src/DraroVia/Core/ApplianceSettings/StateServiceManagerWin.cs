/*
 * Restarts by launching the entry assembly in a new dotnet process, quoting its path so spaces
 * survive. The method returns as soon as the process starts; it neither waits nor stops the
 * current process.
 */
using System.Diagnostics;
using System.Reflection;
using DraroVia.Common.Log;
using DraroVia.Utils;

namespace DraroVia.Core.ApplianceSettings
{
    internal class StateServiceManagerWin : IStateServiceManager
    {
        public void RestartService(string serviceName = null)
        {
            string filePath = Assembly.GetEntryAssembly().Location;
            ProcessStartInfo procStartInfo = new ProcessStartInfo()
            {
                FileName = "dotnet",
                Arguments = string.Format("\"{0}\"", filePath),
                UseShellExecute = false,
                CreateNoWindow = false
            };
            Process proc = new Process() { StartInfo = procStartInfo };
            proc.Start();
        }
    }
}
