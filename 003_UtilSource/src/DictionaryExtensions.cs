/*
 * Lookup and iteration helpers for Dictionary that treat a null dictionary like an empty one. They
 * return the default value, run the else action, or yield no items.
 */
using System;
using System.Collections.Generic;

namespace Util
{
	public static class DictionaryExtensions
	{
		public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue), Type castAndDefaultIfFails = null)
		{
			if (dictionary == null)
			{
				return defaultValue;
			}

			TValue value;
			if (dictionary.TryGetValue(key, out value))
			{
				if (castAndDefaultIfFails != null)
				{
					// With a type given, a stored null or a value not assignable to that type
					// gives defaultValue. For example, an int 5 checked against typeof(string)
					// returns the default.
					if (value == null || castAndDefaultIfFails.IsAssignableFrom(value.GetType()) == false)
					{
						return defaultValue;
					}
					return value;
				}
				return value;
			}

			return defaultValue;
		}

		public static void DoIfGot<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Action<TValue> action, Action elseAction = null)
		{
			if (dictionary == null)
			{
				if (elseAction != null)
				{
					elseAction.Invoke();
				}
				return;
			}

			TValue value;
			if (dictionary.TryGetValue(key, out value))
			{
				if (action != null)
				{
					action.Invoke(value);
				}
			}
			else
			{
				if (elseAction != null)
				{
					elseAction.Invoke();
				}
			}
		}

		public static IEnumerable<KeyValuePair<TKey, TValue>> GetEnumerable<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
		{
			if (dictionary != null)
			{
				foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
				{
					yield return kvp;
				}
			}
			// Iteration is lazy, so the null test runs only when enumeration starts.
			yield break;
		}
	}
}
