/*
 * Component descriptor that also lists the command names the plugin supports.
 */
using System.Collections.Generic;

namespace DraroVia.Common.ComponentModel.Plugin
{
    public interface IPluginDescriptor: IComponentDescriptor
    {
        IEnumerable<string> GetSupportedCommandNames();
    }
}
