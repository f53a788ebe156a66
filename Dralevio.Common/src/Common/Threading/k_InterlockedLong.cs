/*
 * Wraps a long so that increments and reads are atomic across threads; Interlocked.Read keeps
 * 64-bit reads whole even in 32-bit processes.
 */
using System.Threading;

namespace Dralevio.Common.Threading
{
	/// <summary>
	/// A shared counter, updated atomically.
	/// </summary>
	public class k_InterlockedLong
	{
		private long ml_Value;

		public long Increment()
		{
			return Interlocked.Increment(ref ml_Value);
		}

		public static explicit operator long(k_InterlockedLong ak_Value)
		{
			return Interlocked.Read(ref ak_Value.ml_Value);
		}

		public static explicit operator k_InterlockedLong(long al_Value)
		{
			return new k_InterlockedLong { ml_Value = al_Value };
		}
	}
}
