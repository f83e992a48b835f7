/*
 * Internal contract that turns a base path into a list of plugin paths.
 */
using System.Collections.Generic;

namespace DraroVia.Common.ComponentModel.Plugin
{
	internal interface IPlatformPluginDependencyResolver
    {
        List<string> ResolvePluginsPath(string basePath);
	}
}
