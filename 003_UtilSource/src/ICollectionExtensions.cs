/*
 * True only when the collection is non-null and holds at least one element.
 */
using System.Collections.Generic;

namespace Util
{
	public static class ICollectionExtensions
	{
		public static bool HasItems<T>(this ICollection<T> collection)
		{
			return collection != null && collection.Count > 0;
		}
	}
}
