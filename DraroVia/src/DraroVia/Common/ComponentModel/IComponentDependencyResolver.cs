/*
 * Its method matches the ResolveEventHandler signature, so it can be attached to
 * AppDomain.AssemblyResolve.
 */
using System;
using System.Reflection;

namespace DraroVia.Common.ComponentModel
{
    public interface IComponentDependencyResolver
    {
        Assembly AssemblyResolveHandler(object sender, System.ResolveEventArgs args);
    }
}
