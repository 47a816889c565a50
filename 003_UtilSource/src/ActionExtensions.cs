/*
 * Extension methods that run an Action of zero to three arguments only when the delegate is not
 * null. Callers can fire optional callbacks without their own null check, as WebExtensions does
 * for its result callbacks.
 */
using System;

namespace Util
{
	public static class ActionExtensions
	{
		public static void InvokeIfNotNull(this Action action)
		{
			if (action != null)
			{
				action.Invoke();
			}
		}

		public static void InvokeIfNotNull<T>(this Action<T> action, T parameter)
		{
			if (action != null)
			{
				action.Invoke(parameter);
			}
		}

		public static void InvokeIfNotNull<T1, T2>(this Action<T1, T2> action, T1 param1, T2 param2)
		{
			if (action != null)
			{
				action.Invoke(param1, param2);
			}
		}

		public static void InvokeIfNotNull<T1, T2, T3>(this Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3)
		{
			if (action != null)
			{
				action.Invoke(param1, param2, param3);
			}
		}
	}
}
