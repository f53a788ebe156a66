/*
 * Writes configuration elements into database tables through a state machine that steps through
 * database, table, meta-info, row and value as elements start, and back as they end. Starting the
 * meta-info element opens a transaction, reads the table's single-column primary key and existing
 * key values, and creates insert, update and delete commands. The first row's values define their
 * parameters and SQL text. Each row is updated when its key already existed and inserted
 * otherwise. Ending the meta-info element deletes old keys no row rewrote and commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dralevio.Configuration.ReaderWriter;
using System.Text;
using System.Data.Common;

namespace Dralevio.Data.Configuration
{
	public class k_DbElementWriter : IConfigurationElementWriter
	{
		internal const string ms_RowName = "Row";

		internal static readonly string[] mk_MetaInfoNames = { "Rows" };

		private enum e_State
		{
			e_Databases,
			e_Tables,
			e_MetaInfos,
			e_Rows,
			e_Values
		}

		/// <summary>
		/// Maps a value to a parameter type and normalises it through ref. Null becomes
		/// DBNull.Value, which falls to DbType.Object. An enum becomes its underlying number, so an
		/// int-based enum maps to Int32. Unlisted types such as bool or double map to
		/// DbType.Object.
		/// </summary>
		private static DbType MapDbType(ref object ak_Object)
		{
			if (ak_Object == null)
				ak_Object = DBNull.Value;
			var lk_Type = ak_Object.GetType();
			if (lk_Type.IsEnum)
			{
				lk_Type = Enum.GetUnderlyingType(lk_Type);
				ak_Object = Convert.ChangeType(ak_Object, lk_Type);
			}

			if (lk_Type == typeof(string))
				return DbType.String;

			if (lk_Type == typeof(int))
				return DbType.Int32;

			if (lk_Type == typeof(long))
				return DbType.Int64;

			if (lk_Type == typeof(short))
				return DbType.Int16;

			if (lk_Type == typeof(DateTime))
				return DbType.DateTime;

			if (lk_Type == typeof(float))
				return DbType.Single;

			return DbType.Object;
		}

		private DbConnection mk_Conn = null;
		private DbTransaction mk_Transaction = null;
		private readonly string ms_ConnectionName;

		private IDbDataProvider mk_Provider;
		private DbProviderFactory mk_Factory;
		private string ms_TableName;
		private string ms_KeyName;
		private List<object> mk_OldKeyValues;

		private DbCommand mk_UpdateCommand = null;
		private DbCommand mk_DeleteCommand = null;
		private DbCommand mk_InsertCommand = null;
		private DbParameter mk_KeyParameter = null;
		/// <summary>
		/// True from CreateCommands until the first row ends; while set, written values create
		/// parameters instead of filling existing ones.
		/// </summary>
		private bool mb_CreatingCommands = false;

		/// <summary>
		/// Key value of the row being written; null until the key column is seen, so only its first
		/// occurrence in a row counts.
		/// </summary>
		private object mk_KeyValue = null;
		private e_State me_State = e_State.e_Databases;

		public k_DbElementWriter(string as_ConnectionName)
		{
			ms_ConnectionName = as_ConnectionName;
			me_State = e_State.e_Databases;
		}

		private string GetParameterName(string as_Name)
		{
			return "@" + as_Name;
		}

		private bool RetrieveTableInfo()
		{
			try
			{
				// Retrieve the primary key column name (only if we have only one field as a primary key)
				using (DbCommand lk_Command = mk_Conn.CreateCommand())
				{
					lk_Command.Transaction = mk_Transaction;
					lk_Command.CommandText = @"SELECT cu.COLUMN_NAME 
FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc 
INNER JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE cu 
	ON tc.CONSTRAINT_NAME = cu.CONSTRAINT_NAME AND tc.TABLE_NAME = cu.TABLE_NAME
WHERE tc.TABLE_NAME = @TableName AND CONSTRAINT_TYPE = 'PRIMARY KEY'";

					// Set column name parameter
					DbParameter lk_Parameter = lk_Command.CreateParameter();
					lk_Parameter.DbType = DbType.String;
					lk_Parameter.Value = ms_TableName;
					lk_Parameter.ParameterName = "@TableName";
					lk_Parameter.SourceColumn = "TABLE_NAME";
					lk_Command.Parameters.Add(lk_Parameter);

					using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
					{
						// Exactly one primary-key column yields the key name. None, or several as
						// in a composite key, leave it null, and the table is then written without
						// a key.
						if (lk_Reader.Read())
							ms_KeyName = (string)lk_Reader.GetValue(0);
						else
							ms_KeyName = null;
						if (lk_Reader.Read())
							ms_KeyName = null;
					}
				}

				// Retrieve the old key values
				if (ms_KeyName != null)
				{
					// Keys already in the table; rows written later take their key off this list,
					// and whatever remains is deleted at the end.
					mk_OldKeyValues = new List<object>();
					using (DbCommand lk_Command = mk_Conn.CreateCommand())
					{
						lk_Command.Transaction = mk_Transaction;
						lk_Command.CommandText = "SELECT " + ms_KeyName + " FROM " + ms_TableName;

						using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
							while (lk_Reader.Read())
								mk_OldKeyValues.Add(lk_Reader.GetValue(0));
					}
				}
				else
					mk_OldKeyValues = null;
				return true;
			}
			catch
			{
				// Any failure reading the schema or keys returns false, which makes
				// WriteStartElement refuse the meta-info element.
				return false;
			}			
		}

		private void CreateCommands()
		{
			// The insert/update commands
			mk_UpdateCommand = mk_Conn.CreateCommand();
			mk_UpdateCommand.Transaction = mk_Transaction;
			mk_InsertCommand = mk_Conn.CreateCommand();
			mk_InsertCommand.Transaction = mk_Transaction;

			// The delete command
			mk_DeleteCommand = mk_Conn.CreateCommand();
			mk_DeleteCommand.Transaction = mk_Transaction;
			mk_DeleteCommand.CommandText = "DELETE FROM " + ms_TableName;

			mb_CreatingCommands = true;
		}

		private void DisposeCommands()
		{
			if (mk_DeleteCommand != null) mk_DeleteCommand.Dispose();
			mk_DeleteCommand = null;
			if (mk_UpdateCommand != null) mk_UpdateCommand.Dispose();
			mk_UpdateCommand = null;
			if (mk_InsertCommand != null) mk_InsertCommand.Dispose();
			mk_InsertCommand = null;

			mb_CreatingCommands = false;
			mk_KeyParameter = null;
		}

		private void EndCreateCommands()
		{
			var li_ParamCount = mk_UpdateCommand.Parameters.Count;
			var lk_FieldNames = new StringBuilder(7 * li_ParamCount);
			var lk_InsertParams = new StringBuilder(8 * li_ParamCount);
			var lk_UpdateParams = new StringBuilder(14 * li_ParamCount);
			string ls_KeyParams = null;

			foreach (DbParameter lk_Param in mk_UpdateCommand.Parameters)
			{
				if (lk_FieldNames.Length != 0)
				{
					lk_FieldNames.Append(", ");
					lk_InsertParams.Append(", ");
				}

				lk_FieldNames.Append(lk_Param.SourceColumn);
				lk_InsertParams.Append(lk_Param.ParameterName);

				// The key column goes into the INSERT but not into the UPDATE SET list, since it
				// forms the WHERE clause. For example, Id (key) and Name give INSERT INTO T(Id,
				// Name) VALUES (@Id, @Name), UPDATE T SET Name=@Name WHERE Id=@Id and DELETE FROM
				// T WHERE Id=@Id.
				if (lk_Param == mk_KeyParameter)
					ls_KeyParams = lk_Param.SourceColumn + "=" + lk_Param.ParameterName;
				else
				{
					if (lk_UpdateParams.Length != 0)
						lk_UpdateParams.Append(", ");
					lk_UpdateParams.Append(lk_Param.SourceColumn + "=" + lk_Param.ParameterName);
				}
			}

			mk_InsertCommand.CommandText = "INSERT INTO " + ms_TableName + "(" + lk_FieldNames + ") VALUES (" + lk_InsertParams + ")";
			mk_UpdateCommand.CommandText = "UPDATE " + ms_TableName + " SET " + lk_UpdateParams;
			mk_DeleteCommand.CommandText = "DELETE FROM " + ms_TableName;

			// Without a key, UPDATE and DELETE get no WHERE clause, and InsertUpdateRow never runs
			// the update because mk_KeyValue stays null.
			if (ls_KeyParams != null)
			{
				mk_UpdateCommand.CommandText += " WHERE " + ls_KeyParams;
				mk_DeleteCommand.CommandText += " WHERE " + ls_KeyParams;
			}

			mb_CreatingCommands = false;
		}

		private void SetParameter(string as_Name, object ak_Object, bool ab_IsKey)
		{
			var le_DbType = MapDbType(ref ak_Object);
			var ls_ParamName = GetParameterName(as_Name);
			DbParameter lk_Param;

			if (mb_CreatingCommands)
			{
				lk_Param = mk_InsertCommand.CreateParameter();
				lk_Param.DbType = le_DbType;
				lk_Param.ParameterName = ls_ParamName;
				lk_Param.SourceColumn = as_Name;
				mk_InsertCommand.Parameters.Add(lk_Param);
			}
			else
				lk_Param = mk_InsertCommand.Parameters[ls_ParamName];
			lk_Param.Value = ak_Object;

			if (mb_CreatingCommands)
			{
				lk_Param = mk_UpdateCommand.CreateParameter();
				lk_Param.DbType = le_DbType;
				lk_Param.ParameterName = ls_ParamName;
				lk_Param.SourceColumn = as_Name;
				mk_UpdateCommand.Parameters.Add(lk_Param);
			}
			else
				lk_Param = mk_UpdateCommand.Parameters[ls_ParamName];
			lk_Param.Value = ak_Object;

			// The delete command carries only the key parameter, which DeleteOldRows reaches as
			// Parameters[0].
			if (ab_IsKey && mb_CreatingCommands)
			{
				mk_KeyParameter = lk_Param;

				lk_Param = mk_DeleteCommand.CreateParameter();
				lk_Param.DbType = le_DbType;
				lk_Param.ParameterName = ls_ParamName;
				lk_Param.SourceColumn = as_Name;
				mk_DeleteCommand.Parameters.Add(lk_Param);
			}
		}

		private void InsertUpdateRow()
		{
			if (mk_KeyValue != null)
			{
				mk_KeyParameter.Value = mk_KeyValue;
				// A key found among the old keys is taken off the list so DeleteOldRows keeps that
				// row. If the update touches no row, control falls through to the insert.
				var li_Index = mk_OldKeyValues.IndexOf(mk_KeyValue);
				if (li_Index != -1)
				{
					mk_KeyValue = null;
					mk_OldKeyValues.RemoveAt(li_Index);
					if (mk_UpdateCommand.ExecuteNonQuery() != 0)
						return;
				}
			}

			mk_KeyValue = null;
			mk_InsertCommand.ExecuteNonQuery();
		}

		private void DeleteOldRows()
		{
			if (mb_CreatingCommands)
			{
				// no row was written: the delete command has no key parameter and empties the table
				mk_DeleteCommand.ExecuteNonQuery();
				return;
			}

			// Without a key mk_OldKeyValues is null, and the table was already emptied when the
			// first row started.
			if (mk_OldKeyValues == null || mk_OldKeyValues.Count == 0)
				return;

			foreach (var lk_OldKey in mk_OldKeyValues)
			{
				mk_DeleteCommand.Parameters[0].Value = lk_OldKey;
				mk_DeleteCommand.ExecuteNonQuery();
			}
		}

		public void Close()
		{
			DisposeCommands();
			// Only the connection is closed here; commit happens only when WriteEndElement ends
			// the meta-info element.
			if (mk_Conn != null && mk_Conn.State != ConnectionState.Closed)
				mk_Conn.Close();
			mk_Conn = null;
			mk_Transaction = null;
		}

		public void Flush()
		{
		}

		public void Open()
		{
			// Closing first releases any earlier connection and commands; a null connection name
			// uses the provider's default connection.
			Close();
			mk_Provider = k_DataTools.DbDataProvider;
			if (ms_ConnectionName == null)
			{
				mk_Factory = mk_Provider.GetFactory();
				mk_Conn = mk_Provider.CreateConnection();
			}
			else
			{
				mk_Factory = mk_Provider.GetFactory(ms_ConnectionName);
				mk_Conn = mk_Provider.CreateConnection(ms_ConnectionName);
			}
			if (mk_Conn.State != ConnectionState.Open)
				mk_Conn.Open();
		}

		public bool WriteStartDocument()
		{
			me_State = e_State.e_Databases;
			return true;
		}

		public bool WriteEndDocument()
		{
			me_State = e_State.e_Databases;
			return true;
		}

		public bool WriteStartElement(string as_Name)
		{
			switch (me_State)
			{
				case e_State.e_Values:
					return false;

				case e_State.e_Rows:
					// With no key, the first Row start runs the delete command while it still
					// lacks a WHERE clause. This empties the table so every row is inserted
					// afresh.
					if (ms_KeyName == null && mb_CreatingCommands)
						mk_DeleteCommand.ExecuteNonQuery();
					break;

				case e_State.e_MetaInfos:
					mk_Transaction = mk_Conn.BeginTransaction(); // Within a transaction to avoid locking issues
					// On failure the transaction is disposed and the state stays at meta-info,
					// refusing the element.
					if (!RetrieveTableInfo())
					{
						mk_Transaction.Dispose();
						mk_Transaction = null;
						return false;
					}
					CreateCommands();
					break;

				case e_State.e_Tables:
					ms_TableName = as_Name;
					break;
			}
			// One step per started element, so database, table, meta-info and row reach e_Values;
			// an element nested inside a value is refused above.
			me_State++;
			return true;
		}

		public bool WriteEndElement()
		{
			switch (me_State)
			{
				case e_State.e_Values:
					// The first row to end fixes the SQL text from the parameters it created.
					if (mb_CreatingCommands)
						EndCreateCommands();
					InsertUpdateRow();
					break;

				case e_State.e_Rows:
					// Ending the meta-info element deletes stale keys, frees the commands and
					// commits the table's changes.
					DeleteOldRows();
					DisposeCommands();
					mk_Transaction.Commit();
					mk_Transaction = null;
					break;

				case e_State.e_Databases:
					return false;
			}
			me_State--;
			return true;
		}

		public bool WriteElement(string as_Name, object ak_Object)
		{
			switch (me_State)
			{
				case e_State.e_Values:
					// Only the first value named like the key column counts as the key; values
					// outside e_Values are ignored but still return true.
					var lb_IsKey = (mk_KeyValue == null && ms_KeyName != null && as_Name == ms_KeyName);

					SetParameter(as_Name, ak_Object, lb_IsKey);
					if (lb_IsKey)
						mk_KeyValue = ak_Object;
					break;
			}
			return true;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
