/*
 * Copies a non-generic ArrayList into a typed array of the same length, casting each element to T
 * in order; a null list gives null.
 */
using System.Collections;

namespace Util
{
	public static class ArrayListExtensions
	{
		public static T[] ToArray<T>(this ArrayList arrayList)
		{
			if (arrayList != null)
			{
				var array = new T[arrayList.Count];
				int i = 0;
				foreach (var element in arrayList)
				{
					array[i++] = (T)element;
				}
				return array;
			}
			return null;
		}
	}
}
