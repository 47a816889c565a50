/*
 * Extracts a zip archive into the directory that contains it and then deletes the archive.
 */
using System;
using System.Linq;
using System.IO;
using Ionic.Zip;

namespace BribeRen 
{
    public static class Zip
    {
        public static void UnpackAndDelete(string filePath)
        {
            var directoryPath = new FileInfo(filePath).Directory.FullName;
            // The base path ends in a separator so that the prefix check rejects sibling folders:
            // for a directory named data, an entry resolving into data2 does not start with "data"
            // followed by the separator.
            var basePath = directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? directoryPath : directoryPath + Path.DirectorySeparatorChar;
            using (ZipFile zip = ZipFile.Read(filePath))
            {
                foreach(var entry in zip)
                {
                    try 
                    {
                        // Each entry's full path is resolved first, and an entry such as ..\x.txt
                        // that resolves above the directory is logged and skipped. Failures are
                        // logged per entry, and extraction continues with the next one.
                        var targetPath = Path.GetFullPath(Path.Combine(directoryPath, entry.FileName));
                        if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            Util.Log.WriteLine("zip entry outside of target directory not extracted: " + entry.FileName + " in " + filePath);
                            continue;
                        }
                        entry.Extract(directoryPath, ExtractExistingFileAction.OverwriteSilently);
                    }
                    catch(Exception exception)
                    {
                        Util.Log.WriteLine(exception);
                        Util.Log.WriteLine("file extraction from zip failed: " + filePath);
                    }
                }
            }
            // Runs after the ZipFile is disposed, even when entries failed or were skipped; only
            // an exception while reading the archive prevents the deletion.
            File.Delete(filePath);
        }
    }
}
