/*
 * Contract used by ServiceHostController to read and change log settings.
 */
using LogSettingsModel = MiveRel.MetricsStore.InterfaceProvider.Models.LogSettings;
using DraroVia.Common.InterfaceProvider.Rest.DataServices;

namespace MiveRel.MetricsStore.InterfaceProvider.DataServices
{
    public interface IServiceHostService : IDataService
    {
        LogSettingsModel GetLogSettings();
        /// <summary>
        /// ServiceHostService returns false when applying threw.
        /// </summary>
        bool SetLogSettings(LogSettingsModel logSettings);
    }
}
