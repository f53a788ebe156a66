/*
 * Converts each list item to int with Convert.ToInt32, keeping the order; a null item becomes 0.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common
{
	public static class IListExt
	{
		public static int[] ToInt32Array<T>(this IList<T> ak_List)
		{
			var lk_Result = new int[ak_List.Count];
			for (int i = 0; i < lk_Result.Length; ++i)
				lk_Result[i] = Convert.ToInt32(ak_List[i]);
			return lk_Result;
		}
	}
}
