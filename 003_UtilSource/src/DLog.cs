/*
 * Each WriteLine overload looks up the method level + 1 frames up the call stack and the simple
 * name of its declaring type. When Log calls with level 1, frame 2 is the code that called Log.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Util
{
	public static class DLog
	{
		private static String Time
		{
			get
			{
				return String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now);
			}
		}

		public static void WriteLine(String s, int level = 0)
		{
			MethodBase currentMethod = new StackTrace().GetFrame(level + 1).GetMethod();
			Type currentMethodType = currentMethod.DeclaringType;
			// DeclaringType can be null for methods that belong to no type, so the name is read
			// only when a type exists.
			if (currentMethodType != null)
			{
				var currentClass = currentMethodType.Name;
			}
		}

		public static void WriteLine(System.Exception exception, int level = 0)
		{
			MethodBase currentMethod = new StackTrace().GetFrame(level + 1).GetMethod();
			Type currentMethodType = currentMethod.DeclaringType;
			if (currentMethodType != null)
			{
				var currentClass = currentMethodType.Name;
			}
		}

		public static void WriteLine(int level = 0)
		{
			MethodBase currentMethod = new StackTrace().GetFrame(level + 1).GetMethod();
			Type currentMethodType = currentMethod.DeclaringType;
			if (currentMethodType != null)
			{
				var currentClass = currentMethodType.Name;
			}
		}
	}
}
