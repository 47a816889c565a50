using System;
using System.Text;

namespace Util
{
	public static class Base64
	{
		public static string Base64Encode(this String s)
		{
			var result = Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
			return result;
		}

		public static string Base64Decode(this String base64)
		{
			var result = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
			return result;
		}
	}
}
