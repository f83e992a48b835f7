/*
 * Public contract exposing the latest hardware snapshot and a way to re-read it.
 */
using System.Threading.Tasks;

namespace HardwareManagement
{
    public interface IHardwareManagement
    {
        HardwareInfo Hardware { get; }
        Task RefreshAsync();
    }
}
