/*
 * Filters a configuration's bound component types by whether they implement the plugin or
 * interface-provider interface, keeping bind order. ToList copies the result, so later Bind calls
 * do not change it.
 */
using DraroVia.Common.ComponentModel.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Core
{
    internal static class PlatformConfigurationExtensions
    {
        internal static IEnumerable<Type> GetBoundPlugins(this PlatformConfiguration cfg)
        {
            return cfg.BoundComponents.Where(cmp => typeof(IPlatformPlugin).IsAssignableFrom(cmp)).ToList();
        }

        internal static IEnumerable<Type> GetBoundInterfaceProviders(this PlatformConfiguration cfg)
        {
            return cfg.BoundComponents.Where(cmp => typeof(DraroVia.Common.ComponentModel.InterfaceProvider.IInterfaceProvider).IsAssignableFrom(cmp)).ToList();
        }
    }
}
