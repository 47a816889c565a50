using System.Collections.Generic;
using System.Linq;

namespace BribeRen
{
    /// <summary>
    /// Hashset of files that may eventually get downloaded
    /// </summary>
    public static class FileDownloadList
    {
        #region Public Properties

        /// <summary>
        /// Returns the number of files in the list
        /// </summary>
        public static int Count { get { return filesToDownload.Count; } }

        /// <summary>
        /// Returns the first file in the download queue
        /// </summary>
        public static FileDownloadInfo First
        {
            // Throws InvalidOperationException when the set is empty. A HashSet keeps no insertion
            // order, so this is whichever element enumeration yields first, not the oldest one
            // added.
            get
            {
                return filesToDownload.AsQueryable().First();
            }
        }

        /// <summary>
        /// Returns the total length of all the files to be downloaded
        /// </summary>
        public static long TotalFileLength
        {
            get
            {
                // Returns 0 for an empty set.
                long length = 0;

                foreach (var item in filesToDownload)
                {
                    length = length + item.Length;
                }

                return length;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so all callers share one set. Duplicates are decided by FileDownloadInfo's
        /// equality.
        /// </summary>
        private static HashSet<FileDownloadInfo> filesToDownload = new HashSet<FileDownloadInfo>();

        #endregion

        #region Public Functions

        /// <summary>
        /// Adds an element to the list
        /// </summary>
        /// <param name="element">Element to add</param>
        public static void Add(FileDownloadInfo element)
        {
            // Adding an element the set already contains does nothing.
            FileDownloadList.filesToDownload.Add(element);
        }

        /// <summary>
        /// Removes an element from the list
        /// </summary>
        /// <param name="element">Element to remove</param>
        public static void Remove(FileDownloadInfo element)
        {
            // Removing an element that is not in the set does nothing.
            FileDownloadList.filesToDownload.Remove(element);
        }

        /// <summary>
        /// Clears the list
        /// </summary>
        public static void Clear()
        {
            FileDownloadList.filesToDownload.Clear();
        }

        #endregion
    }
}
