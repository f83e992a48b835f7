/*
 * Supplies fixed memory and processor figures on non-Linux platforms instead of querying the
 * machine: byte counts, 2600 MHz and one processor. GetProcessorAsync wraps the synchronous result
 * in a completed task.
 */
using System.Threading.Tasks;

namespace HardwareManagement
{
    internal class HardwareWinInfoProvider : IHardwareProvider
    {
        public MemoryInfo GetMemory()
        {
            return new MemoryInfo
            {
                Total = 8348450816,
                Free = 929030144,
                Used = 5309153280
            };
        }

        public Task<ProcessorInfo> GetProcessorAsync()
        {
            return Task.FromResult(GetProcessor());
        }

        public ProcessorInfo GetProcessor()
        {
            var cpuMhz = 2600m;
            var processorCount = 1;
            return new ProcessorInfo(cpuMhz, processorCount);
        }
    }
}
