/*
 * Runs the action on each element in order, doing nothing when the sequence or the action is null.
 */
using System;
using System.Collections.Generic;

namespace Util
{
	public static class IEnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
		{
			if (enumerable != null && action != null)
			{
				foreach (var element in enumerable)
				{
					action.Invoke(element);
				}
			}
		}
	}
}
