/*
 * Supplies interface-provider component files from a directory under the application base,
 * searching all its subdirectories for the provider file pattern. Files whose path contains
 * ".Views.dll" or ".DTO.dll", ignoring case, are set aside as related files, and the rest are
 * returned as component files. GetComponentRelatedFiles reflects the most recent GetFiles call, so
 * it is only filled after GetFiles runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using DraroVia.Core.ComponentModel.Loader;
using DraroVia.Common.ComponentModel;

namespace DraroVia.Core.InterfaceProvider.Loader
{
	class InterfaceProviderFilesProvider : IComponentFilesProvider
	{
        const string DefaultFileSearchString = @"*.Platform.InterfaceProvider.*.dll";
        const string DefaultDirectory = @"InterfaceProviders";
        const string DefaultViewsFile = @".Views.dll";
        const string DefaultDtoFile = @".DTO.dll";

        private ComponentPath _path;
        private List<string> _relatedFiles = new List<string>();

        public InterfaceProviderFilesProvider(string interfaceDirectory = DefaultDirectory)
        {
            _path = new ComponentPath(interfaceDirectory);			
		}
		

        public IEnumerable<string> GetFiles()
        {
            // A missing directory returns null, which ComponentLoader.RescanComponents treats as
            // no files.
            if (!IsValid())
                return null;

            // Related files are reset on every call, so they reflect only the latest scan.
            _relatedFiles.Clear();

            var files = Directory.EnumerateFiles(_path.GetRootPath(), DefaultFileSearchString, SearchOption.AllDirectories);

            var viewFiles = files?.Where(file => file.IndexOf(DefaultViewsFile, StringComparison.InvariantCultureIgnoreCase) != -1 || file.IndexOf(DefaultDtoFile, StringComparison.InvariantCultureIgnoreCase) != -1) ?? Enumerable.Empty<string>();

            if(viewFiles.Count() > 0)
            {
                _relatedFiles.AddRange(viewFiles);
            }
            // Except removes duplicate paths, and the result stays lazy, so the directory is
            // enumerated again when the caller reads it.
            return files.Except(viewFiles);
        }

        public IEnumerable<string> GetComponentRelatedFiles()
        {
            return _relatedFiles;
        }

        public bool IsValid()
        {
            return Directory.Exists(_path.GetRootPath());
        }
    }
}
