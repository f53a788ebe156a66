using System.Collections.Generic;

namespace Dralevio.Common.Linq
{
	public static class IEnumerableExt
	{
		/// <summary>
		/// Splits the sequence into consecutive chunks of at most ai_Size items.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> ak_Source, int ai_Size)
		{
			var lk_Batch = new List<T>(ai_Size);
			foreach (T lk_Item in ak_Source)
			{
				lk_Batch.Add(lk_Item);
				if (lk_Batch.Count == ai_Size)
				{
					yield return lk_Batch;
					lk_Batch = new List<T>(ai_Size);
				}
			}
			if (lk_Batch.Count != 0)
				yield return lk_Batch;
		}
	}
}
