/*
 * Pairs one memory snapshot with one processor snapshot taken together by HardwareManagement.
 */
namespace HardwareManagement
{
    public class HardwareInfo
    {
        public MemoryInfo Memory { get; }
        public ProcessorInfo Processor { get; }

        public HardwareInfo(MemoryInfo memory, ProcessorInfo processor)
        {
            Memory = memory;
            Processor = processor;
        }
    }
}
