/*
 * Implemented per platform: memory is read synchronously, processor data asynchronously.
 */
using System.Threading.Tasks;

namespace HardwareManagement
{
    internal interface IHardwareProvider
    {
        MemoryInfo GetMemory();

        Task<ProcessorInfo> GetProcessorAsync();
    }

}
