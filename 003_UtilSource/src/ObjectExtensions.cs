/*
 * Runs a delegate on an object only when it is non-null, or only when it casts to a given
 * reference type. Otherwise the helpers fall back to a default value or an else action.
 */
using System;

namespace Util
{
	public static class ObjectExtensions
	{
		public static void NullSafe<T>(this T obj, Action<T> action) where T : class
		{
			if (ReferenceEquals(obj, null) == false)
			{
				if (action != null)
				{
					action.Invoke(obj);
				}
			}
		}

		public static Out NullSafe<In, Out>(this In obj, Func<In, Out> function, Out defaultValue = default(Out)) where In : class
		{
			if (ReferenceEquals(obj, null) || function == null)
			{
				return defaultValue;
			}

			return function.Invoke(obj);
		}

		public static void As<T>(this object obj, Action<T> action, Action elseAction = null) where T : class
		{
			var castedObject = obj as T;

			if (obj != null && castedObject != null)
			{
				// Unlike in NullSafe, action is invoked without a null check, so it must be
				// supplied whenever the cast can succeed.
				action.Invoke(castedObject);
			}
			else
			{
				if (elseAction != null)
				{
					elseAction.Invoke();
				}
			}
		}
	}
}
