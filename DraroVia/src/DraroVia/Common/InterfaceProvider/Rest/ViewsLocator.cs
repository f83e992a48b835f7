/*
 * Redirects Razor view lookups from the /Views/ folder to /WebService/Views/. It adds no
 * per-request values, so every request gets the same locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Razor;

namespace DraroVia.Common.InterfaceProvider.Rest
{
    public class ViewsLocator : IViewLocationExpander
    {
        public void PopulateValues(ViewLocationExpanderContext context)
        {
            // do nothing but implement
        }

        public virtual IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {
            // {2} is area, {1} is controller,{0} is the action

            return viewLocations.Select(f => f.Replace("/Views/", "/WebService/Views/"));
        }
    }
}
