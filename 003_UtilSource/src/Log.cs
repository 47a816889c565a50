/*
 * Sends every log call to both DLog and FileLog, adding one to level so their stack lookups skip
 * this class and report the code that called Log.
 */
using System;

namespace Util
{
	public static class Log
	{
		public static void WriteLine(String s, int level = 0)
		{
			DLog.WriteLine(s, level + 1);
			FileLog.WriteLine(s, level + 1);
		}

		public static void WriteLine(System.Exception exception, int level = 0)
		{
			DLog.WriteLine(exception, level + 1);
			FileLog.WriteLine(exception, level + 1);
		}

		public static void WriteLine(int level = 0)
		{
			DLog.WriteLine(level + 1);
			FileLog.WriteLine(level + 1);
		}
	}
}
