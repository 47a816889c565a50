/*
 * Writes log entries to one file, each under a header of the time and the calling class and method
 * found from the stack trace. Setup must run before any WriteLine, since writer is assigned only
 * there. Setup creates a missing directory and overwrites an existing file. Every entry is flushed
 * at once, so it reaches the file without waiting for the writer to close.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace Util
{
	public static class FileLog
	{
		private static StreamWriter writer;

		private static String Time
		{
			get
			{
				return String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now);
			}
		}

		public static void Setup(string filePath)
		{
			var info = new FileInfo(filePath);
			if (info.Directory.Exists == false)
			{
				Directory.CreateDirectory(info.Directory.FullName);
			}

			writer = new StreamWriter(filePath, append: false);
		}

		public static void WriteLine(String s, int level = 0)
		{
			// Frame 0 is this method, so level + 1 skips it. Through Log, level is 1, and frame 2
			// is the code that called Log.
			MethodBase currentMethod = new StackTrace().GetFrame(level + 1).GetMethod();
			Type currentMethodType = currentMethod.DeclaringType;
			var currentClass = currentMethodType == null ? String.Empty : currentMethodType.Name;

			writer.WriteLine(String.Format("[{0}] {1}.{2}", Time, currentClass, currentMethod.Name));
			// The body line is tab-indented under the "[time] Class.Method" header, and a null
			// message is written as "(null)".
			writer.WriteLine(s == null ? "\t(null)" : String.Format("\t{0}", s));
			writer.Flush();
		}

		public static void WriteLine(System.Exception exception, int level = 0)
		{
			MethodBase currentMethod = new StackTrace().GetFrame(level + 1).GetMethod();
			Type currentMethodType = currentMethod.DeclaringType;
			var currentClass = currentMethodType == null ? String.Empty : currentMethodType.Name;
			
			writer.WriteLine(String.Format("[{0}] {1}.{2}", Time, currentClass, currentMethod.Name));
			writer.WriteLine(exception == null ? "\t(null)" : String.Format("\t{0}", exception.ToString()));
			writer.Flush();
		}

		public static void WriteLine(int level = 0)
		{
			MethodBase currentMethod = new StackTrace().GetFrame(level + 1).GetMethod();
			Type currentMethodType = currentMethod.DeclaringType;
			var currentClass = currentMethodType == null ? String.Empty : currentMethodType.Name;

			writer.WriteLine(String.Format("[{0}] {1}.{2}", Time, currentClass, currentMethod.Name));
			writer.Flush();
		}
	}
}
