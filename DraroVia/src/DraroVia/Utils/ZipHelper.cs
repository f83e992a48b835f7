using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DraroVia.Utils
{
    public static class ZipHelper
    {
        /// <summary>
        /// Creates a zip archive holding each directory (as a folder named like it) and each file (at the top level).
        /// Missing sources are skipped.
        /// </summary>
        /// <param name="progress">Receives the share of entries written so far (0..1); may be null.</param>
        public static void CreateFromDirectories(IEnumerable<string> directories, IEnumerable<string> files, string zipFileName, Action<double> progress)
        {
            var entries = new List<(string Path, string EntryName)>();
            // Null lists count as empty, and paths that do not exist are skipped without error.
            foreach (var dir in (directories ?? Enumerable.Empty<string>()).Where(Directory.Exists))
            {
                // The trailing separator is trimmed so GetFileName returns the folder name:
                // "/data/logs/" gives "logs".
                var root = Path.GetFileName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(dir)));
                // Entries are collected before the archive is opened, so the progress total is
                // known up front.
                entries.AddRange(Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
                    .Select(f => (f, Path.Combine(root, Path.GetRelativePath(dir, f)).Replace('\\', '/'))));
            }

            // Files are named only by their file name, so two files with the same name give two
            // entries with the same name.
            entries.AddRange((files ?? Enumerable.Empty<string>()).Where(File.Exists).Select(f => (f, Path.GetFileName(f))));

            // Create mode needs a new file; opening fails if zipFileName already exists.
            using (var archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    // ReadWrite and Delete sharing lets files be read while other processes still
                    // write or remove them.
                    using (var source = new FileStream(entries[i].Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var target = archive.CreateEntry(entries[i].EntryName, CompressionLevel.Optimal).Open())
                    {
                        source.CopyTo(target);
                    }

                    // Progress is reported after each entry, e.g. 3 of 4 gives 0.75; with no
                    // entries it is never called.
                    progress?.Invoke((double)(i + 1) / entries.Count);
                }
            }
        }
    }
}
