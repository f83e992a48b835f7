/*
 * Reads memory and processor figures on Linux by running shell commands through BashToShellAdapter
 * and parsing their text output. GetMemory parses the second line of `free -b`. GetProcessorAsync
 * awaits two /proc/cpuinfo queries, the clock of the first MHz line and a count of matching lines,
 * then builds a ProcessorInfo. Parse failures inside the try blocks are logged and leave the
 * affected values at zero.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using DraroVia.Utils.Linux;

namespace HardwareManagement
{
    internal class HardwareLinuxInfoProvider : IHardwareProvider
    {
        private const string GetCpuCommand = "GetCpuInfo.sh";
        private const string ScriptsFolder = "Scripts";

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Values are in bytes
        /// </summary>
        /// <returns></returns>
        public MemoryInfo GetMemory()
        {
            var command = "free -b";
            // Takes the second output line (the Mem row) and splits it on runs of spaces. Index 0
            // is the row label, so indexes 1 to 3 hold total, used and free. This split runs
            // outside the try, so output with fewer than two lines throws to the caller.
            var rawMemInfo = BashToShellAdapter.ExecuteBashCommandWithRedirectOutput(command).Split(Environment.NewLine)[1].Split(" ", StringSplitOptions.RemoveEmptyEntries);
            var memory = new MemoryInfo();
            try
            {
                // Fields are parsed in order; if one fails, those already set keep their values
                // and the rest stay zero.
                memory.Total = decimal.Parse(rawMemInfo[1]);
                memory.Used = decimal.Parse(rawMemInfo[2]);
                memory.Free = decimal.Parse(rawMemInfo[3]);
            }
            catch (Exception ex)
            {
                _logger.Error("GetMemory failed : " + ex.Message);
                _logger.Debug("GetMemory failed : " + ex.StackTrace);
            }

            return memory;
        }

        public async Task<ProcessorInfo> GetProcessorAsync()
        {
            var processorNumber = 0;
            var cpuMhz = 0m;
            try
            {
                // Values assigned before a failure are kept, so a bad MHz string still yields the
                // parsed processor count with 0 MHz.
                var rawCpuMhz = await GetCpuMhzAsync();
                var rawCPUCore = await GetCpuNumberAsync();
                processorNumber = int.Parse(rawCPUCore);
                // Invariant culture matches the dot separator in /proc/cpuinfo, e.g. "2600.000"
                // parses and rounds to 2600.
                cpuMhz = Math.Round(decimal.Parse(rawCpuMhz, CultureInfo.InvariantCulture),0);
            }
            catch (Exception ex)
            {
                _logger.Error("GetProcessor failed : " + ex.Message);
                _logger.Debug("GetProcessor failed : " + ex.StackTrace);
            }

            return new ProcessorInfo(cpuMhz, processorNumber);
        }

        private async Task<string> GetCpuMhzAsync()
        {
            var command = "cat /proc/cpuinfo | grep MHz | head -n 1";
            var commandResult = await BashToShellAdapter.ExecuteBashCommandAsync(command);
            var result = commandResult.Result;
            var output = result.Split(":");

            // Keeps the text after the last colon, e.g. "cpu MHz : 2600.000" gives "2600.000".
            return output.Last().Trim();
        }

        private async Task<string> GetCpuNumberAsync()
        {
            // Counts the lines containing "process"; the wc -l text is returned for int.Parse in
            // GetProcessorAsync.
            var command = "cat /proc/cpuinfo  | grep process| wc -l";
            var commandResult = await BashToShellAdapter.ExecuteBashCommandAsync(command);
            return commandResult.Result;
        }
    }
}
