using System;
using System.IO;
using Util;

namespace BribeRen {

    public static class FileSystem {

        public static string DirectoryPathByCreatingDirectoryOnFilesystemIfNeeded(string path) {
            var directoryInfo = new DirectoryInfo(path);

            if (!directoryInfo.Exists) {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string FilePathByCreatingDirectoryOnFilesystemIfNeeded(string path) {
            var directoryInfo = new FileInfo(path).Directory;
            if (!directoryInfo.Exists) {
                Directory.CreateDirectory(directoryInfo.FullName);
            }
            return path;
        }

        public static void DeleteDirectoryWithContents(string path) {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            if (directoryInfo.Exists) {
                foreach (var file in directoryInfo.GetFiles("*", SearchOption.AllDirectories)) {
                    try {
                        file.Delete();
                    } catch (Exception e) {
                        Log.WriteLine("could not delete file: " + file.FullName);
                        Log.WriteLine(e);
                    }
                }
                try {
                    Directory.Delete(path, true);
                } catch (Exception e) {
                    Log.WriteLine("could not delete directory: " + path);
                    Log.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// To replace a file that is in use, we cannot simply delete it.
        /// So we download the new version as name + "_new" and try to replace the old file
        /// with this function.
        /// This function first renames the old file (if present) to name + "_old", then it
        /// renames the new file to name. After successful renaming, it will delete the
        /// file "_old", so the temp files are removed.
        /// This will ensure that always a valid version of the original file is present and
        /// also that the "_new" file does not exist afterwards.
        /// </summary>
        public static void ApplyNewFile(string fileName) {
            string new_file = fileName + "_new";
            string file = fileName;
            string old_file = fileName + "_old";
            Log.WriteLine ("trying to replace " + file + " with " + new_file);
            try {
                if (new FileInfo (new_file).Exists) {
                    if (new FileInfo (file).Exists) {
                        if (new FileInfo (old_file).Exists) {
                            File.SetAttributes(old_file, FileAttributes.Normal);
                            File.Delete (old_file);
                        }
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Move (file, old_file);
                    }
                    File.SetAttributes(new_file, FileAttributes.Normal);
                    File.Move (new_file, file);
                }
            } catch (Exception e) {
                if (new FileInfo (old_file).Exists && !new FileInfo(file).Exists) {
                    File.SetAttributes(old_file, FileAttributes.Normal);
                    File.Move (old_file, file);
                }
                Log.WriteLine ("An exception occured while trying to replace " + fileName + " - exception: " + e.Message);
            } finally {
                if (new FileInfo (file).Exists && new FileInfo (old_file).Exists) {
                    try {
                        File.Delete (old_file);
                    } catch (Exception e) {
                        Log.WriteLine ("An exception occured while trying to delete " + fileName + " - exception: " + e.Message);
                    }
                }
            }
        }

        public static bool IsDirectory(string path) {
            return Directory.Exists(path);
        }

        internal static void DeleteUserDataDirectoriesWithContent() {
            DeleteDirectoryWithContents(Shared.Config.HtmlFolderPath);
            DeleteDirectoryWithContents(Shared.Config.HtmlExpertSystemFolderPath);
            DeleteDirectoryWithContents(Shared.Config.DataExpertSystemFolderPath);
            DeleteDirectoryWithContents(Shared.Config.HtmlBestellfixFolderPath);
            DeleteDirectoryWithContents(Shared.Config.DataBestellfixFolderPath);
        }
    }
}
