using System;
using System.Collections.Generic;

namespace MelbeTo.Core.Helpers
{
	public static class AddRangeUtils
	{
		public static void AddRange<T>(this System.Collections.Generic.ICollection<T> collection, IEnumerable<T> enumerable)
		{
			foreach (var item in enumerable)
			{
				if (!collection.Contains(item))
				{
					collection.Add(item);
				}
			}
		}
	}
}
