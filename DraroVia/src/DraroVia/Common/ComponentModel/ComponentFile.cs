/*
 * Holds a component file's path and its containing directory, plus either a list of related file
 * paths or a companion DTO file path, depending on which constructor is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraroVia.Common.ComponentModel
{
    internal class ComponentFile
    {
        public readonly string FilePath;
        public readonly string DirectoryPath;

        /// <summary>
        /// Only the second constructor sets this; the first leaves it null.
        /// </summary>
        public string DtoFilePath;
        public List<string> References = new List<string>();

        public ComponentFile(string componentFile, IEnumerable<string> relatedFiles = null)
        {
            
            this.FilePath = componentFile;

            if (relatedFiles != null && relatedFiles.Count() > 0)
            {
                References?.AddRange(relatedFiles);
            }

            // Derived from FilePath, so a bare file name gives an empty directory string.
            this.DirectoryPath = System.IO.Path.GetDirectoryName(this.FilePath);
        }

        public ComponentFile(string componentFile, string dtoFile = "")
        {
            this.FilePath = componentFile;
            this.DtoFilePath = dtoFile;
            this.DirectoryPath = System.IO.Path.GetDirectoryName(this.FilePath);
        }
    }
}
