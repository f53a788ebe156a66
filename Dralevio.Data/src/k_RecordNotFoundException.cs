using System;


namespace Dralevio.Data
{
	/// <summary>
	/// Record not found exception.
	/// </summary>
	public class k_RecordNotFoundException : Exception
	{
		#region Constructor

		public k_RecordNotFoundException(string as_Table, int ai_Idx)
			: this(string.Format("Record with idx {1} not found in the table {0}.", as_Table, ai_Idx), as_Table, ai_Idx)
		{
		}

		public k_RecordNotFoundException(string as_Message, string as_Table, int ai_Idx)
			: base(as_Message)
		{
			ms_Table = as_Table;
			mi_Idx = ai_Idx;
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Table name in the queried catalog.
		/// </summary>
		public string TableName
		{
			get
			{
				return ms_Table;
			}
		}

		/// <summary>
		/// Idx (primary key) of the record requested.
		/// </summary>
		public int Idx
		{
			get
			{
				return mi_Idx;
			}
		}

		#endregion Properties

		#region Variables

		private readonly string ms_Table;

		private readonly int mi_Idx;

		#endregion Variables
	}
}
