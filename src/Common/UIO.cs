/*
 * Turns a list of paths into FileInfo objects: a directory yields its own files, an existing file
 * yields itself, and anything else is skipped. The files are produced lazily, so the disk is read
 * only as the caller enumerates.
 */
using System.IO;
using System.Collections.Generic;

namespace calvaVan.Common
{
    public static class UIO
    {
        public static IEnumerable<FileInfo> GetAllFiles(this IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    // Only the directory's top-level files are listed; subdirectories are not
                    // searched.
                    foreach (var file in Directory.GetFiles(path))
                    {
                        yield return new FileInfo(file);
                    }

                    continue;
                }

                if (File.Exists(path))
                {
                    yield return new FileInfo(path);
                }
            }
        }
    }
}
