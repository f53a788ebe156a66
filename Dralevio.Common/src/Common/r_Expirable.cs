using System;

namespace Dralevio.Common
{
	/// <summary>
	/// A value with its UTC expiration time.
	/// </summary>
	public struct r_Expirable
	{
		public static readonly DateTime NeverExpiredTime = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);

		public readonly object Value;
		public readonly DateTime ExpirationTime;

		public r_Expirable(object ak_Value, DateTime ar_ExpirationTime)
		{
			Value = ak_Value;
			ExpirationTime = ar_ExpirationTime;
		}
	}
}
