/*
 * Converts strings to and from Base64 through their UTF-8 bytes, so "hi" encodes to "aGk=" and
 * decodes back to "hi".
 */
using System;
using System.Text;

namespace Util
{
	public static class Base64
	{
		public static string Base64Encode(this String s)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
		}

		public static string Base64Decode(this String base64)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
		}
	}
}
