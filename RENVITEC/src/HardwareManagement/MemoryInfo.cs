/*
 * Mutable memory figures; the Linux provider fills them in bytes, zero when unparsed.
 */
namespace HardwareManagement
{
    public class MemoryInfo
    {
        public decimal Total;
        public decimal Used;
        public decimal Free;

        public MemoryInfo()
        {

        }
    }
}
