/*
 * String helpers that test for null or blank text, turn empty into null and give an MD5 hex digest
 * of the UTF-8 bytes. Parsers for each signed and unsigned integer width return a caller-chosen
 * default instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Util
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this String s)
		{
			return String.IsNullOrEmpty(s);
		}

		public static bool IsNullOrWhiteSpace(this String s)
		{
			return String.IsNullOrWhiteSpace(s);
		}

		public static bool IsNotNullOrWhiteSpace(this String s)
		{
			return !String.IsNullOrWhiteSpace(s);
		}

		public static String NullIfEmpty(this String s)
		{
			// Only the empty string becomes null; whitespace such as " " is returned unchanged.
			return s.IsNullOrEmpty() == false ? s : null;
		}

		public static String ToMD5(this String s)
		{
			byte[] hash;
			using (var md5 = MD5.Create())
			{
				// Encoding.GetBytes throws on null, so s must not be null here.
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
			}
			var sBuilder = new StringBuilder();

			for (int i = 0; i < hash.Length; i++)
			{
				// Each byte becomes two lowercase hex digits, giving 32 characters for the 16-byte
				// hash.
				sBuilder.Append(hash[i].ToString("x2"));
			}
			return sBuilder.ToString();
		}

		public static short ParseInt16OrDefault(this String s, short defaultValue = 0)
		{
			if (s == null)
			{
				return defaultValue;
			}

			short value;
			// TryParse uses the current culture and fails on non-numeric text and on values
			// outside the type's range. For example, "40000" exceeds Int16's 32767 and gives
			// defaultValue.
			if (Int16.TryParse(s, out value) == false)
			{
				return defaultValue;
			}

			return value;
		}

		public static int ParseInt32OrDefault(this String s, int defaultValue = 0)
		{
			if (s == null)
			{
				return defaultValue;
			}

			int value;
			if (Int32.TryParse(s, out value) == false)
			{
				return defaultValue;
			}

			return value;
		}

		public static long ParseInt64OrDefault(this String s, long defaultValue = 0L)
		{
			if (s == null)
			{
				return defaultValue;
			}

			long value;
			if (Int64.TryParse(s, out value) == false)
			{
				return defaultValue;
			}

			return value;
		}

		public static ushort ParseUInt16OrDefault(this String s, ushort defaultValue = 0)
		{
			if (s == null)
			{
				return defaultValue;
			}

			ushort value;
			// For the unsigned types a negative value such as "-1" fails to parse and gives
			// defaultValue.
			if (UInt16.TryParse(s, out value) == false)
			{
				return defaultValue;
			}

			return value;
		}

		public static uint ParseUInt32OrDefault(this String s, uint defaultValue = 0U)
		{
			if (s == null)
			{
				return defaultValue;
			}

			uint value;
			if (UInt32.TryParse(s, out value) == false)
			{
				return defaultValue;
			}

			return value;
		}

		public static ulong ParseUInt64OrDefault(this String s, ulong defaultValue = 0UL)
		{
			if (s == null)
			{
				return defaultValue;
			}

			ulong value;
			if (UInt64.TryParse(s, out value) == false)
			{
				return defaultValue;
			}

			return value;
		}
	}
}
