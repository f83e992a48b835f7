/*
 * Loads assemblies from disk, either from a file path or by searching a directory's DLLs for a
 * matching assembly name. Before it loads, the path overload compares the file's full assembly
 * name with every non-dynamic assembly in the current domain and returns null on a match, so
 * callers get null both for "already loaded" and for "not loaded". Files named in the
 * application's dependency context are loaded by name through the default loader, others from
 * their path. Referenced assemblies found beside the loaded file are then loaded one level deep,
 * and their failures are only traced.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Loader;
using Microsoft.Extensions.DependencyModel;
using DraroVia.Common.Log;

namespace DraroVia.Core.ComponentModel.Loader
{
    //This class can load assembly by full name in specified folder path
    static class AssemblyLoader
    {

        #region Constants + members

        private static readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();
        #endregion

        #region Helpers
        public static Assembly LoadFromAssemblyPath(string assemblyFullPath, bool loadReferenced = true)
        {
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(assemblyFullPath);

            // Look up two dependencies lists to check if this assembly was, already loaded by default loader context
            bool isInCompileDependencies = DependencyContext.Default.CompileLibraries.Any(l => l.Name.Equals(fileNameWithoutExtension, StringComparison.OrdinalIgnoreCase));
            // The match is case-insensitive on the file name without extension: "Foo.Bar.dll"
            // matches a library listed as "foo.bar".
            bool isInRuntimeDependencies = DependencyContext.Default.RuntimeLibraries.Any(l => l.Name.Equals(fileNameWithoutExtension, StringComparison.OrdinalIgnoreCase));

            // Reading the assembly name from a file that is not a valid assembly throws, and that
            // exception reaches the caller of this method.
            if (IsAssemblyLoaded(assemblyFullPath))
            {
                _logger.Trace($"Assebmly '{assemblyFullPath}' already loaded.");
                return null;
            }

            // For the "Foo.Bar.dll" example, a dependency-context match leads to
            // Assembly.Load("Foo.Bar"), whereas an unlisted file is loaded from its full path.
            Assembly assembly = isInCompileDependencies | isInRuntimeDependencies ? Assembly.Load(fileNameWithoutExtension) : Assembly.LoadFrom(assemblyFullPath);
            if (assembly != null)
            {
                if (loadReferenced)
                {
                    LoadReferencedAssemblies(assembly);
                }
            }

            return assembly;
        }

        public static Assembly LoadFromAssemblyPath(AssemblyName assemblyName, string directoryPath, bool loadReferenced = true, bool useCulture = true)
        {
            // Only the top level of the directory is searched, and files are tried in the order
            // Directory.GetFiles returns them.
            IEnumerable<string> assemblies = GetAssembliesPaths(directoryPath);
            Assembly resultAssembly = null;

            foreach(string assemblyPath in assemblies)
            {
                AssemblyName curAssemblyName = null;
                // DLLs that are not managed assemblies cannot yield a name and are skipped by the
                // null check below.
                try
                {
                    curAssemblyName = AssemblyLoadContext.GetAssemblyName(assemblyPath);
                }
                catch(Exception)
                {
                    //Ignore all this errors
                }

                if(curAssemblyName == null)
                {
                    continue;
                }

                // The first matching file wins, and its load result is returned even when it is
                // null because that assembly was already loaded.
                if(EqualsAssemblyNames(assemblyName, curAssemblyName, useCulture))
                {
                    resultAssembly = LoadFromAssemblyPath(assemblyPath, loadReferenced);
                    break;
                }                
            }

            return resultAssembly;
        }

        private static bool EqualsAssemblyNames(AssemblyName name1, AssemblyName name2, bool useCulture = true)
        {
            if(name1 == null || name2 == null)
            {
                return false;
            }

            if(string.Compare(name1.Name, name2.Name, ignoreCase: true) != 0)
            {
                return false;
            }

            // With useCulture set, the requested version must be at least the file's version, so a
            // request for 2.0 matches a 1.5 file, but a request for 1.0 does not match 2.0.
            // Without it, only the simple name is compared.
            return useCulture ? (name1.Version.CompareTo(name2.Version) >= 0) : true;
        }

        /// <summary>
        /// Dynamic assemblies are left out of the already-loaded comparison.
        /// </summary>
        static IEnumerable<Assembly> GetLoadedAssemblies()
        {
            return from p in AppDomain.CurrentDomain.GetAssemblies()
                   where !p.IsDynamic
                   select p;
        }

        private static IEnumerable<string> GetAssembliesPaths(string directoryPath)
        {
            return Directory.GetFiles(directoryPath, "*.dll");
        }

        private static bool IsAssemblyLoaded(string assemblyFullPath)
        {            
            var loadedAssemblies = GetLoadedAssemblies();
            AssemblyName nameInfo = AssemblyLoadContext.GetAssemblyName(assemblyFullPath);
            return loadedAssemblies.Any(p =>
            {
                AssemblyName name = p.GetName();
                // Full names include version, culture and public key token, and they are compared
                // with exact, case-sensitive equality.
                return nameInfo.FullName.Equals(name.FullName);
            });
        }

        private static bool IsAssemblyLoaded(AssemblyName assemblyNameInfo)
        {
            var loadedAssemblies = GetLoadedAssemblies();
            return loadedAssemblies.Any(p =>
            {
                AssemblyName name = p.GetName();
                return assemblyNameInfo.FullName.Equals(name.FullName);
            });
        }

        private static void LoadReferencedAssemblies(Assembly assembly)
        {
            string folderPath = Path.GetDirectoryName(assembly.Location);
            string fileName = assembly.GetName().Name + ".dll";

            // Collects the simple names of the DLLs in the loaded assembly's own folder; only
            // references whose name appears in this list are attempted.
            List<string> files = Directory.GetFiles(folderPath, "*.dll").Where(x => x != fileName).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

            AssemblyName[] referenced = assembly.GetReferencedAssemblies();

            foreach (AssemblyName assemblyName in referenced)
            {
                if (files.Contains(assemblyName.Name))
                {
                    string refAssemblyFileName = assemblyName.Name + ".dll";
                    string path = Path.Combine(folderPath, refAssemblyFileName);
                    try
                    {
                        // Passing false keeps loading to one level: references of these references
                        // are not followed here.
                        LoadFromAssemblyPath(path, false);
                    }
                    catch (Exception e)
                    {
                        // A failing reference is logged at trace level and does not stop the
                        // remaining references or fail the parent load.
                        _logger.Trace(e.Message);
                        _logger.Trace(e.StackTrace);
                    }
                }
            }
        }

        #endregion
    }
}
