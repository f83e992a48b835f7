/*
 * Serves as an AssemblyResolve handler that looks for a missing dependency among the DLLs in the
 * requesting assembly's folder. Requests with no requesting assembly, or coming from the entry
 * assembly's folder, return null and are left to the runtime. Any exception during the lookup is
 * swallowed and also gives null. So does a match that AssemblyLoader reports as already loaded.
 */
using System;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using DraroVia.Common.ComponentModel;

namespace DraroVia.Core.ComponentModel.Loader
{
    class ComponentDependencyResolver : IComponentDependencyResolver
    {
        private ComponentFile _componentFile;

        public ComponentDependencyResolver(ComponentFile componentFile)
        {
            _componentFile = componentFile;
        }

        /**
         * This function will try to resolve references of components.
         */
        public Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;

            if(args.RequestingAssembly == null)
            {
                return null;
            }

            try
            {
                if(args?.Name != null)
                {
                    string pluginFolder = Path.GetDirectoryName(args.RequestingAssembly.Location);
                    // The two directory strings are compared exactly, so case or separator
                    // differences count as separate folders.
                    if(pluginFolder.Equals(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)))
                    {
                        //Don't need to resolve here, as platform is also .NET core library.
                        return null;
                    }

                    AssemblyName assemblyName = new AssemblyName(args.Name);
                    // With useCulture false, a file matches by simple name alone, whatever its
                    // version.
                    assembly = AssemblyLoader.LoadFromAssemblyPath(assemblyName, pluginFolder, loadReferenced: true, useCulture : false);
                }
            }
            catch(Exception)
            {

            }           

            return assembly;
        }
    }
}
