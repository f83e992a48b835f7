/*
 * Reads and switches the Windows sshd service with sc: running means the query output contains
 * RUNNING, and switching starts or stops it.
 */
using DraroVia.Utils;

namespace DraroVia.Core.ApplianceSettings
{
    internal partial class SshServiceManagerWin
    {
        private const string SshServiceName = "sshd";

        public bool GetState()
        {
            return ShellHelper.ExecuteCommand("sc", "query", SshServiceName).Output.Contains("RUNNING");
        }

        public void SetState(bool enable)
        {
            ShellHelper.ExecuteCommand("sc", enable ? "start" : "stop", SshServiceName);
        }
    }
}
