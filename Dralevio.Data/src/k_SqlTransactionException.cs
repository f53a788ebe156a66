/*
 * Exception type that carries only a message, for failures related to SQL transactions.
 */
using System;

namespace Dralevio.Data
{
	/// <summary>
	/// SQL transaction related exception.
	/// </summary>
	public class k_SqlTransactionException : Exception
	{
		public k_SqlTransactionException(string as_Message)
			: base(as_Message)
		{
		}
	}
}
