/*
 * Base loader that turns the files supplied by a files provider into component descriptors.
 * RescanComponents keeps existing non-DTO files and pairs each one with a sibling ".DTO.dll" when
 * there is one. LoadComponents then loads each pair with its own dependency resolver and collects
 * the descriptors that the subclass builds in OnComponentLoaded. Loading subscribes resolve
 * handlers on the current domain, loads the DTO assembly before the plugin assembly, and
 * instantiates the type named by the plugin's AssemblyProduct attribute. Failures along this path
 * are logged and mark the file as skipped instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DraroVia.Common.ComponentModel;
using DraroVia.Common.Log;

namespace DraroVia.Core.ComponentModel.Loader
{
    /// <summary>
    /// Represents the top base component loader
    /// Main purpose of this class is to provide base loader functionality to all components
    /// </summary>
    /// <typeparam name="TComponent"></typeparam>
    abstract class ComponentLoader<TComponent> where TComponent : class, IPlatformComponent
    {
        /// <summary>
        /// Created on first access of Components through the list's parameterless constructor, with
        /// thread-safe initialization.
        /// </summary>
        protected Lazy<List<ComponentDescriptor<TComponent>>> _components = new Lazy<List<ComponentDescriptor<TComponent>>>(isThreadSafe: true);
        protected AppDomain _domain;


        protected readonly NLog.ILogger _logger = PlatformLogManager.GetDefaultLogger();

        /// <summary>
        /// Subclasses wrap the new instance in a descriptor; whatever they return, including null,
        /// is what LoadComponent returns.
        /// </summary>
        protected abstract ComponentDescriptor<TComponent> OnComponentLoaded(TComponent pluginInstance);

        public List<ComponentDescriptor<TComponent>> Components => _components.Value;

        /// <summary>
        /// Return appdomain where components loaded
        /// If none, use default app domain
        /// </summary>
        public AppDomain Domain => _domain ?? (_domain = AppDomain.CurrentDomain);

        /// <summary>
        /// Loads the components found in the files supplied by the given files provider
        /// </summary>
        public IEnumerable<ComponentDescriptor<TComponent>> LoadComponents(IComponentFilesProvider filesProvider)
        {
            var components = new List<ComponentDescriptor<TComponent>>();
            var componentFiles = RescanComponents(filesProvider);
            foreach(var file in componentFiles)
            {
                // Each file gets a fresh resolver from GetDependencyResolver, so subclasses can
                // supply per-file resolution.
                var component = LoadComponent(file, GetDependencyResolver(file));
                // Null covers every failure in LoadComponent: a missing or already-loaded
                // assembly, a missing Product attribute or type, a failed instantiation, or any
                // exception.
                if(component == null)
                {
                    _logger?.Warn($"Component file '{file.FilePath}' was skipped");
                    continue;
                }

                components.Add(component);                
            }

            return components;
        }

        #region Helpers

        protected virtual ComponentDescriptor<TComponent> LoadComponent(ComponentFile fileDescriptor, IComponentDependencyResolver dependencyResolver)
        {
            try
            {
                //we have to resolve dependencies
                AppDomain.CurrentDomain.AssemblyResolve += dependencyResolver.AssemblyResolveHandler;
                // Subscribed on every LoadComponent call, next to the per-file AssemblyResolve
                // handler.
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_ReflectionOnlyAssemblyResolve;

                // An empty DtoFilePath, which RescanComponents sets when no DTO file exists, skips
                // the DTO load. When a DTO file does exist, it is loaded before the plugin
                // assembly.
                Assembly dtoAssembly = !string.IsNullOrEmpty(fileDescriptor.DtoFilePath) ? AssemblyLoader.LoadFromAssemblyPath(fileDescriptor.DtoFilePath) : null;
                Assembly pluginAssembly = AssemblyLoader.LoadFromAssemblyPath(fileDescriptor.FilePath);

                if (dtoAssembly != null)
                {
                    AppDomain.CurrentDomain.Load(dtoAssembly.FullName);
                }
                if (pluginAssembly != null)
                {
                    AppDomain.CurrentDomain.Load(pluginAssembly.FullName);
                }

                // AssemblyLoader also returns null for an assembly that is already loaded, so
                // loading the same plugin file a second time is skipped here.
                if (pluginAssembly == null)
                {
                    _logger.Trace($"Assembly {fileDescriptor.FilePath} wasn't load.");
                    return null;
                }
                
                object[] pluginAssemblyCustomAttributes = pluginAssembly?.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                AssemblyProductAttribute attProduct = pluginAssemblyCustomAttributes?.OfType<AssemblyProductAttribute>().FirstOrDefault();

                if(string.IsNullOrEmpty(attProduct?.Product))
                {
                    _logger.Error($"Assembly attribute 'Product' information is not specified for assembly with name '{pluginAssembly?.FullName}'");
                    return null;
                }

                // The match is case-sensitive on the short type name, without namespace: Product
                // "MyPlugin" matches a type Foo.MyPlugin, and the first such type is used.
                Type type = pluginAssembly.GetTypes().FirstOrDefault(t => t.Name.Equals(attProduct.Product)); // Assumes one component per assembly, whose type name matches the Product attribute
                if(type == null)
                {
                    _logger.Error($"Type of assembly '{pluginAssembly.FullName}' with name '{attProduct.Product}' is not exist");
                    return null;
                }

                // Activator.CreateInstance needs a public parameterless constructor and throws
                // otherwise, which the catch below handles. A type that does not implement
                // TComponent gives null through the as cast.
                TComponent componentInstance = Activator.CreateInstance(type) as TComponent;
                if(componentInstance == null)
                {
                    _logger.Error($"Instance of type '{type}' is null");
                    return null;
                }
                
                return OnComponentLoaded(componentInstance);
            }
            catch(Exception e)
            {
                // Exceptions from resolving, loading, reflection or OnComponentLoaded all end here
                // and are reported as a skipped component.
                _logger.Error($"LoadPlugin method failed. Error message: {e.Message}");
                _logger.Debug($"Stack Trace: {e.StackTrace}");
                return null;
            }
        }

        /// <summary>
        /// Looks in the requesting assembly's folder by simple name, ignoring version, and also
        /// loads that match's references.
        /// </summary>
        Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.RequestingAssembly == null)
            {
                return null;
            }

            string pluginFolder = Path.GetDirectoryName(args.RequestingAssembly.Location);
            return AssemblyLoader.LoadFromAssemblyPath(new AssemblyName(args.Name), pluginFolder, useCulture: false);

        }

        /// <summary>
        /// Detects the component files and pairs each with its DTO assembly when one exists
        /// </summary>
        protected IEnumerable<ComponentFile> RescanComponents(IComponentFilesProvider filesProvider)
        {            
            // A provider may return null, for example when its directory is missing; this is
            // treated as no files.
            IEnumerable<string> filesToLoad = filesProvider.GetFiles();
            if (filesToLoad == null)
            {
                return Enumerable.Empty<ComponentFile>();
            }

            // The check is ordinal and case-sensitive, so a file named "x.dto.dll" is not filtered
            // out and is treated as a main component file.
            IEnumerable<string> mainfiles = filesToLoad.Where(file => file.IndexOf(".DTO.dll", StringComparison.Ordinal) == -1);
            var files = new List<ComponentFile>();

            foreach (string file in mainfiles)
            {
                if (!File.Exists(file))
                {
                    continue;
                }
                // For "C:\p\A.dll" this builds "C:\p\A.DTO.dll".
                string dtofile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".DTO.dll");
                if (!File.Exists(dtofile))
                {
                    // An empty string marks "no DTO", which LoadComponent tests with
                    // IsNullOrEmpty.
                    dtofile = "";
                }
                files.Add(new ComponentFile(file, dtofile));
            }

            return files;
        }

        /// <summary>
        /// Provides a dependency resolver for a given component (plugin)
        /// </summary>
        protected virtual IComponentDependencyResolver GetDependencyResolver(ComponentFile forComponentFile)
        {
            // Virtual so derived loaders can return a different IComponentDependencyResolver.
            return new ComponentDependencyResolver(forComponentFile);
        }
        #endregion
    }
}
