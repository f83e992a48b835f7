/*
 * Holds a component directory name and resolves it against the application base directory.
 */
using System;
using System.IO;

namespace DraroVia.Core.ComponentModel.Loader
{
    class ComponentPath
    {
        string _componentDirectoryName;

        public ComponentPath(string componentDirectoryName)
        {
            _componentDirectoryName = componentDirectoryName;
        }

        public string DirectoryName => _componentDirectoryName;

        public string GetRootPath() 
        {
            // Path.Combine returns the directory name unchanged when it is an absolute path.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DirectoryName);            
        }
    }
}
