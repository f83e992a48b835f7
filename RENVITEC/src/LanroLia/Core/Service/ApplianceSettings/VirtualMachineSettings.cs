namespace LanroLia.Core.Service.ApplianceSettings
{
    using NLog;
    using LanroLia.Common.Appliance;
    using DraroVia.Utils.Linux;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Represents the virtual machine settings.
    /// </summary>
    public class VirtualMachineSettings
    {
        /// <summary>
        /// Runs through sudo. Empty output is mapped to Unknown by ConvertToHypervisor.
        /// </summary>
        private const string VirtWhatCommand = "sudo virt-what";
        // Logger instance for logging events and errors
        private ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the hypervisor type of the virtual machine.
        /// </summary>
        /// <returns>The hypervisor type.</returns>
        public HypervisorType GetHypervisorType()
        {
            _logger.Info("Get hypervisor type");
            // On Windows no command is run at all.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _logger.Info("OS Platform is Windows");
                // Return unknown for Windows operating system
                return HypervisorType.Unknown;
            }
            return GetHypervisor();
        }

        private HypervisorType GetHypervisor()
        {
            //Execute the virt-what command to get hypervisor information
            try
            {
                // Any exception from running the command yields Unknown instead of reaching the
                // caller.
                string output = BashToShellAdapter.ExecuteBashCommandWithRedirectOutput(VirtWhatCommand);
                return ConvertToHypervisor(output);
            }
            catch (Exception e)
            {
                _logger.Error("GetHypervisor failed with error: " + e.Message);
                _logger.Error("GetHypervisor failed with error: " + e.StackTrace);
                return HypervisorType.Unknown;
            }
        }

        
        /// <summary>
        /// Converts the input string to the corresponding hypervisor type.
        /// </summary>
        /// <param name="input">The input string representing the hypervisor type.</param>
        /// <returns>The corresponding hypervisor type.</returns>
        private HypervisorType ConvertToHypervisor(string input)
        {
            if (String.IsNullOrEmpty(input))
            {
                _logger.Error("Hypervisor type is empty");
                return HypervisorType.Unknown;
            }
            // Removing newlines also joins several lines of output. "kvm\n" becomes "kvm", but
            // "hyperv\nkvm\n" becomes "hypervkvm" and falls to Unknown. A "\r" is not removed.
            string cleanedOutput = input.Replace("\n", "");
            switch(cleanedOutput)
            {
                // Matching is exact and case-sensitive.
                case "vmware":
                    return HypervisorType.VMware;
                case "hyperv":
                    return HypervisorType.HyperV;
                case "kvm":
                    return HypervisorType.Kvm;
                default:
                    _logger.Error($"Unknown hypervisor type: ['{cleanedOutput}']");
                    return HypervisorType.Unknown;
            }
        }
    }
}
