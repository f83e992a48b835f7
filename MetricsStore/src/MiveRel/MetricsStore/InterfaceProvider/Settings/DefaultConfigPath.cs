namespace MiveRel.MetricsStore.InterfaceProvider.Settings
{
    ///<summary>
    /// Defines default config file paths.
    ///</summary>
    public static class DefaultConfigPath
    {
        ///<summary>
        /// Products root directory.
        ///</summary>
        public const string Root = "/etc/miverel/";

        ///<summary>
        /// Machine UUID configuration file.
        ///</summary>
        public const string MachineUuid = "/etc/miverel/machine.uuid";
    }
}
