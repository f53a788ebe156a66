/*
 * Packs 64 boolean flags into one ulong, with bit i holding flag i. The indexer reads and writes
 * single bits, and the other members test either the whole word or a list of indexes.
 */
using System.Collections.Generic;

namespace Dralevio.Collections.Specialized
{
	/// <summary>
	/// 64 flags in one word.
	/// </summary>
	public struct k_BitSet64
	{
		private ulong ml_Bits;

		public k_BitSet64(ulong al_Bits)
		{
			ml_Bits = al_Bits;
		}

		public bool this[int ai_Index]
		{
			// For index 3 the mask is 1UL << 3 = 8, and the flag counts as set when that bit of
			// the word is 1.
			get { return (ml_Bits & (1UL << ai_Index)) != 0; }
			set { ml_Bits = value ? ml_Bits | (1UL << ai_Index) : ml_Bits & ~(1UL << ai_Index); }
		}

		public bool HasAnySet
		{
			get { return ml_Bits != 0; }
		}

		public bool HasNoneSet
		{
			get { return ml_Bits == 0; }
		}

		public IEnumerable<int> IndexesSet
		{
			get
			{
				for (int i = 0; i < 64; ++i)
					if ((ml_Bits & (1UL << i)) != 0)
						yield return i;
			}
		}

		public void Clear()
		{
			ml_Bits = 0;
		}

		/// <summary>
		/// Called with no indexes, this returns true, while IsAnySet returns false.
		/// </summary>
		public bool AreAllSet(params int[] ak_Indexes)
		{
			foreach (int i in ak_Indexes)
				if (!this[i])
					return false;
			return true;
		}

		public bool IsAnySet(params int[] ak_Indexes)
		{
			foreach (int i in ak_Indexes)
				if (this[i])
					return true;
			return false;
		}
	}
}
