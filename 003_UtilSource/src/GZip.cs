/*
 * Decompresses a gzip file into a target file, creating or overwriting it, by copying 4096-byte
 * chunks until Read returns zero.
 */
using System.IO;
using System.IO.Compression;

namespace Util
{
	public static class GZip
	{
		public static void DecompressFile(string sourcePath, string targetPath)
		{
			using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open))
			using (GZipStream unzip = new GZipStream(sourceStream, CompressionMode.Decompress))
			{
				byte[] bytes = new byte[4096];

				using (FileStream destinationStream = new FileStream(targetPath, FileMode.Create))
				{
					var read = 0;
					do
					{
						// Read may return fewer than 4096 bytes, so only that many are written.
						read = unzip.Read(bytes, 0, 4096);
						if (read > 0)
						{
							destinationStream.Write(bytes, 0, read);
						}
					} while (read > 0);
				}
			}
		}
	}
}
