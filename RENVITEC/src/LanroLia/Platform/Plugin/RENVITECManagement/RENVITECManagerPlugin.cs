/*
 * Platform plug-in entry for RENVITEC management. It registers under a fixed component identity,
 * reports no supported command names, and on initialization only logs a message and reports
 * success.
 */
using DraroVia.Common;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.ComponentModel.Plugin;
using DraroVia.Common.Log;

namespace LanroLia.Platform.Plugin.RENVITECManagement
{
    /// <summary>
    /// The RENVITEC management plug-in.
    /// </summary>
    public class RENVITECManagerPlugin : PlatformPlugin
    {
        public const string PluginUid = "5B0E6C9A-3D1F-4E7B-9A42-6C1D8E2F7A10";

        public RENVITECManagerPlugin()
            : base(new ComponentInfo(PluginUid, typeof(RENVITECManagerPlugin).FullName, "RENVITEC management", "RENVITEC management plug-in", true))
        {
            Logger = PlatformLogManager.GetDefaultLogger();
        }

        public override IEnumerable<string> GetSupportedCommandNames()
        {
            return Enumerable.Empty<string>();
        }

        protected override bool OnInitialize(IPlatform platform)
        {
            Logger.Info("RENVITEC management plug-in initialized.");
            return true;
        }
    }
}
