/*
 * Hashes a file's contents with MD5 into a lowercase hex string and checks a file against an
 * expected hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
	public static class MD5Utils
	{
		public static string GetMd5Hash(string filePath)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] data = new byte[0];
				using (var fileStream = File.OpenRead(filePath))
				{
					data = md5.ComputeHash(fileStream);
				}

				StringBuilder sBuilder = new StringBuilder();
				for (int i = 0; i < data.Length; i++)
				{
					// "x2" gives two lowercase hex digits per byte, so the 16 hash bytes become 32
					// characters; 0x0A becomes "0a".
					sBuilder.Append(data[i].ToString("x2"));
				}

				return sBuilder.ToString();
			}
		}

		public static bool VerifyMd5Hash(string filePath, string hash)
		{
			string hashOfInput = GetMd5Hash(filePath);
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;
			// The ordinal, case-insensitive comparison lets an uppercase expected hash match the
			// lowercase one computed here.
			if (0 == comparer.Compare(hashOfInput, hash))
			{
				return true;
			}
			return false;
		}
	}
}
