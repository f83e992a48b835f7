/*
 * Processor clock in MHz and processor count, fixed at construction.
 */
namespace HardwareManagement
{
    public class ProcessorInfo
    {
        public readonly decimal CpuMhz;
        public readonly int CpuNumber;

        /// <summary>
        /// Clock times count, e.g. 4 processors at 2600 MHz give 10400.
        /// </summary>
        public decimal CurrentSpeed => CpuNumber * CpuMhz; 
        public ProcessorInfo(decimal cpuMhz, int cpuNumber )
        {
            CpuMhz = cpuMhz;
            CpuNumber = cpuNumber;
        }
    }
}
