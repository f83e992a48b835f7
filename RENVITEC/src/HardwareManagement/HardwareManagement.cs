/*
 * Holds the current HardwareInfo as a singleton and picks the Linux provider on Linux, the Windows
 * provider otherwise. Construction fetches a first snapshot by blocking on the async gather.
 * RefreshAsync replaces Hardware with a new snapshot, reading memory first and then awaiting
 * processor data.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DraroVia.Utils;

namespace HardwareManagement
{
    public class HardwareManagement : Singleton<HardwareManagement>, IHardwareManagement
    {
        private IHardwareProvider _hardwareProvider;
        public HardwareInfo Hardware { get; private set; }

        private HardwareManagement() : this(true) { }

        private HardwareManagement(bool initiate = true)
        {
            // Инициализация провайдера в зависимости от платформы
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _hardwareProvider = new HardwareLinuxInfoProvider();
            }
            else
            {
                _hardwareProvider = new HardwareWinInfoProvider();
            }

            // Получаем начальные данные синхронно один раз
            Hardware = GetHardwareInfoAsync().GetAwaiter().GetResult();
        }

        public static async Task<HardwareManagement> CreateAsync()
        {
            var hardwareManagement = new HardwareManagement(false);
            // The constructor has already taken a snapshot; this replaces it with a fresh one
            // before the instance is returned.
            await hardwareManagement.RefreshAsync();
            return hardwareManagement;
        }

        public async Task RefreshAsync()
        {
            Hardware = await GetHardwareInfoAsync();
        }

        private async Task<HardwareInfo> GetHardwareInfoAsync()
        {
            var memory = _hardwareProvider.GetMemory();
            var processor = await _hardwareProvider.GetProcessorAsync();

            return new HardwareInfo(memory, processor);
        }
    }
}
