using System;
using System.Collections.Generic;

namespace Sharpie {
	public static class CollectionExtensions {
		public static T DequeueOrDefault<T> (this Queue<T> queue)
		{
			return queue.Count > 0 ? queue.Dequeue () : default (T);
		}

		/// <summary>
		/// Removes and returns the first item that matches, or default when none does.
		/// </summary>
		public static T RemoveFirst<T> (this List<T> list, Func<T, bool> predicate)
		{
			var index = list.FindIndex (item => predicate (item));
			if (index < 0)
				return default (T);

			var item = list [index];
			list.RemoveAt (index);
			return item;
		}
	}
}
