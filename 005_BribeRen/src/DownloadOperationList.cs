/*
 * Holds one shared static set of pending file downloads and sums the byte lengths of the entries
 * marked as updates.
 */
using System.Collections.Generic;
using System.Linq;

namespace BribeRen
{
	public static class DownloadOperationList
	{
		public static int Count { get { return filesToDownload.Count; } }
		/// <summary>
		/// Throws when the set is empty, and HashSet order is unspecified, so this returns some
		/// entry, not necessarily the first one added.
		/// </summary>
		public static FileDownloadInfo First { get { return filesToDownload.AsQueryable().First(); } }
		static HashSet<FileDownloadInfo> filesToDownload = new HashSet<FileDownloadInfo>();
		public static long TotalFileLength
		{
			get
			{
				long sum=0;
				foreach(var item in filesToDownload) if (item.Operation == FileDownloadInfo.OperationType.Update)sum += item.Length;
				return sum;
			}
		}
		public static void Add(FileDownloadInfo element)
		{ 
			filesToDownload.Add(element);
		}
		public static void Remove(FileDownloadInfo element)
		{
			filesToDownload.Remove(element);
		}
		public static void Clear()
		{
			filesToDownload.Clear();
		}
	}
}
