using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DraroVia.Common.ComponentModel;
using DraroVia.Core.ComponentModel.Loader;

namespace DraroVia.Core.Plugin.Loader
{
    /// <summary>
    /// Provides dynamic access to the plugin files
    /// </summary>
    class PluginFilesProvider : IComponentFilesProvider
    {
        /// <summary>
        /// Matches names like "Foo.Platform.Plugin.Bar.dll", searched recursively under the root.
        /// DTO assemblies match the same mask and are split off below.
        /// </summary>
        private const string DefaultFileSearchString = "*.Platform.Plugin.*.dll";
        private const string DefaultDirectory        = "PlatformPlugins";
        private const string DefaultDtoFile          = ".DTO.dll";
        private ComponentPath _path;
        List<string> _relatedFiles = new List<string>();

        /// <summary>
        /// Creates class instance with specified path to search component binaries in
        /// </summary>
        /// <param name="pluginDirectory"></param>
        public PluginFilesProvider(string pluginDirectory = DefaultDirectory)
        {
            _path = new ComponentPath(pluginDirectory);
        }

        /// <summary>
        /// Returns component files in the available directory. 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetFiles()
        {
            //Cannot return anything as the necessary load path container is not valid
            if(!IsValid())
                return null;

            // Rebuilt on every call, so GetComponentRelatedFiles reflects only the last GetFiles.
            // A missing root returns null, not an empty sequence.
            _relatedFiles.Clear();

            //Splitting files into to subsets: the one with *.Plugin.* mask and .DTO.dll

            //Collect all component related files
            var files = Directory.EnumerateFiles(_path.GetRootPath(), DefaultFileSearchString, SearchOption.AllDirectories);

            //Make a copy set of files matching DTO file mask
            var dtoFiles = files?.Where(file => file.IndexOf(DefaultDtoFile, StringComparison.InvariantCultureIgnoreCase) != -1)
                           ?? Enumerable.Empty<string>();

            //Save DTO related files aside as they need to be loaded separately  
            if(dtoFiles.Count() > 0)
            {
                // The DTO test is a case-insensitive substring match on the full path. files is a
                // lazy enumeration, so Count, AddRange and the Except each walk the directory tree
                // again.
                _relatedFiles.AddRange(dtoFiles); 
            }

            //return into DynamicComponentLoader core the set of plugin files except DTO files
            return files.Except(dtoFiles);

        }

        public IEnumerable<string> GetComponentRelatedFiles()
        {
            return _relatedFiles;
        }

        /// <summary>
        /// Checks if files provider can provide any files to the loader.
        /// Can be used by operator to call 
        /// </summary>
        /// <returns>can provide files or not</returns>
        public bool IsValid()
        {
            // False when the root directory does not exist.
            return Directory.Exists(_path.GetRootPath());
        }
    }
}
