/*
 * Exposes one database connection as a tree of configuration elements that a caller walks one node
 * at a time: the database, then each table, then a single "Rows" grouping, then each row, then
 * each column value. A state field records the current level, and each level has its own index. A
 * level reports a start element while its index is in range and an end element once the index
 * reaches its count, so every node is visited on entry and again on exit. Open must run before
 * navigation. MoveToNext descends into a child while the child index is still -1, otherwise steps
 * to the next sibling or climbs back up, and TryReadValue reads the current column and then
 * advances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Data.Configuration
{
	public class k_DbElementReader : IConfigurationElementReader, IDisposable
	{
		#region Structure
		/// <summary>
		/// Names of the grouping level between a table and its rows; its length is the count that
		/// IsLastMetaInfo tests, so this single entry gives one grouping per table.
		/// </summary>
		internal static readonly string[] mk_MetaInfoNames = { "Rows" };
		internal const string ms_RowName = "Row";

		/// <summary>
		/// Tree levels from outermost to innermost; me_State holds the level the reader is
		/// positioned on.
		/// </summary>
		private enum e_State : int
		{
			e_Databases,
			e_Tables,
			e_MetaInfos,
			e_Rows,
			e_Values,
		}
		#endregion

		private readonly string ms_ConnectionName;

		private DbProviderFactory mk_Factory;
		private IDbDataProvider mk_Provider;

		private string[] mk_DatabaseNames;
		private DbConnection mk_Conn;
		
		private e_State me_State;
		private short mi_DatabaseIndex;
		
		private string[] mk_TableNames;
		private string ms_TableName;
		private short mi_TableIndex;
		private DbDataReader mk_DataReader;
		
		private short mi_MetaInfoIndex;
		
		/// <summary>
		/// mi_RowCount counts successful Read calls for the current table and mi_RowIndex counts
		/// rows stepped into; they become equal once a Read fails, which ends the row level.
		/// </summary>
		private short mi_RowCount;
		private short mi_RowIndex;

		private short mi_ValueIndex;
		private string[] mk_ValueNames;

		/// <summary>
		/// Index fields start at -1, meaning "not yet entered"; Open must still be called, since no
		/// connection exists yet.
		/// </summary>
		public k_DbElementReader(string as_ConnectionName)
		{
			ms_ConnectionName = as_ConnectionName;
			me_State = e_State.e_Databases;
			mi_DatabaseIndex = -1;
			mi_TableIndex = -1;
			mi_MetaInfoIndex = -1;
			mi_RowIndex = -1;
			mi_ValueIndex = -1;
		}

		#region Private properties
		/// <summary>
		/// Lists every table that INFORMATION_SCHEMA.TABLES reports on the open connection, in the
		/// order the server returns them.
		/// </summary>
		private string[] LoadTableNames()
		{
			List<string> lk_Result = new List<string>();
			using (DbCommand lk_Command = mk_Conn.CreateCommand())
			{
				lk_Command.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
				{
					while (lk_Reader.Read())
					{
						lk_Result.Add((string)lk_Reader.GetValue(0));
					}
				}
			}
			return lk_Result.ToArray();
		}

		/// <summary>
		/// Returns the name given to MoveTo when no list is loaded or no table index is set; an
		/// index equal to the list length returns null, the name of the table level's end element.
		/// </summary>
		private string TableName
		{
			get
			{
				if (mk_TableNames == null || mi_TableIndex == -1)
				{
					return ms_TableName;
				}
				return (mi_TableIndex == mk_TableNames.Length) ? null : mk_TableNames[mi_TableIndex];
			}
		}

		private string[] DatabaseNames
		{
			get
			{
				if (mk_DatabaseNames == null)
				{
					// Built lazily with one entry, so the walk covers exactly one database: the
					// connection's own, or, without a connection, the name parsed from the
					// connection string.
					mk_DatabaseNames = new string[] { mk_Conn != null ? mk_Conn.Database : RetrieveDatabaseName() };
				}

				return mk_DatabaseNames;
			}
		}

		private string DatabaseName
		{
			get
			{
				// An index equal to the length, which marks the end element, maps back to 0, so
				// the closing node reports the same name as the opening one.
				short li_Index = (short)((mi_DatabaseIndex != -1 && mi_DatabaseIndex == DatabaseNames.Length) ? 0 : mi_DatabaseIndex);
				return mk_DatabaseNames[li_Index];
			}
		}

		private string RetrieveDatabaseName()
		{
			DbConnectionStringBuilder lk_Builder = mk_Factory.CreateConnectionStringBuilder();
			lk_Builder.ConnectionString = mk_Provider.GetConnectionString(ms_ConnectionName);
			object lk_Value = null;
			// Tries the "database" key first, then "datasource"; returns an empty string when
			// neither is present.
			if (lk_Builder.TryGetValue("database", out lk_Value) || lk_Builder.TryGetValue("datasource", out lk_Value))
			{
				return lk_Value.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Prefers the provider's own identifier quoting. If the factory gives no command builder
		/// or quoting is unsupported, it falls back to brackets with each "]" doubled, so "a]b"
		/// becomes "[a]]b]".
		/// </summary>
		private string QuoteTableName(string as_Name)
		{
			try
			{
				DbCommandBuilder lk_Builder = mk_Factory.CreateCommandBuilder();
				if (lk_Builder != null)
				{
					return lk_Builder.QuoteIdentifier(as_Name);
				}
			}
			catch (NotSupportedException)
			{
			}
			return "[" + as_Name.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Runs SELECT * on the current table and caches its column names as the names of the value
		/// level; any exception returns false, which MoveToNext passes back to its caller.
		/// </summary>
		private bool OpenReader()
		{
			try
			{
				DbCommand lk_Command = mk_Factory.CreateCommand();
				lk_Command.Connection = mk_Conn;
				lk_Command.CommandText = "SELECT * FROM " + QuoteTableName(TableName);
				mk_DataReader = lk_Command.ExecuteReader();
				mk_ValueNames = new string[mk_DataReader.FieldCount];
				for (int li_Idx = 0; li_Idx != mk_ValueNames.Length; ++li_Idx)
				{
					mk_ValueNames[li_Idx] = mk_DataReader.GetName(li_Idx);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void CloseReader()
		{
			if (mk_DataReader != null && !mk_DataReader.IsClosed)
			{
				mk_DataReader.Close();
			}
			mk_DataReader = null;
			mk_ValueNames = null;
		}

		/// <summary>
		/// With a loaded list, positions one before the found index and lets MoveToNextTable step
		/// onto it: names {A, B} and "B" give IndexOf 1, then 0, then 1. A name absent from the
		/// list returns false. Without a list, only the name is kept, and TableName reports it.
		/// </summary>
		private bool MoveToTable(string as_Name)
		{
			ms_TableName = as_Name;
			if (mk_TableNames != null)
			{
				mi_TableIndex = (short)Array.IndexOf(mk_TableNames, as_Name);
				if (mi_TableIndex == -1)
				{
					return false;
				}
				mi_TableIndex -= 1;
				return MoveToNextTable();
			}
			else
			{
				CloseReader();
				me_State = e_State.e_Tables;
				mi_MetaInfoIndex = -1;
				return true;
			}
		}

		private bool MoveToNextDatabase()
		{
			mi_DatabaseIndex++;
			me_State = e_State.e_Databases;
			mi_TableIndex = -1;
			ms_TableName = null;
			return true;
		}

		private bool MoveToNextTable()
		{
			CloseReader();
			// Table names load only on the first step into the table level of a normal walk, not
			// when MoveTo supplied a name.
			if (ms_TableName == null && mk_TableNames == null && mk_Conn != null)
			{
				mk_TableNames = LoadTableNames();
			}
			if (mk_TableNames != null)
			{
				mi_TableIndex++;
			}
			me_State = e_State.e_Tables;
			mi_MetaInfoIndex = -1;
			return true;
		}

		private bool MoveToNextMetaInfo()
		{
			// The data reader is opened only when the grouping is entered from the table level;
			// stepping on from the row level leaves the reader as it is.
			if (me_State == e_State.e_Tables && !OpenReader())
			{
				return false;
			}
			mi_MetaInfoIndex++;
			me_State = e_State.e_MetaInfos;
			mi_RowIndex = -1;
			mi_RowCount = 0;
			return true;
		}

		private bool MoveToNextRow()
		{
			mi_RowIndex++;
			me_State = e_State.e_Rows;
			mi_ValueIndex = -1;
			// A failed Read leaves mi_RowCount unchanged, so IsLastRow turns true: with two rows,
			// index/count go 0/1, 1/2, then 2/2, which is the end element.
			if (mk_DataReader.Read())
			{
				mi_RowCount++;
			}
			return true;
		}

		private bool MoveToNextValue()
		{
			mi_ValueIndex++;
			me_State = e_State.e_Values;
			return true;
		}

		private bool IsLastDatabase
		{
			get
			{
				return mk_DatabaseNames != null && mi_DatabaseIndex == mk_DatabaseNames.Length;
			}
		}

		private bool IsLastTable
		{
			get
			{
				return mk_TableNames != null && mi_TableIndex == mk_TableNames.Length;
			}
		}

		private bool IsLastMetaInfo
		{
			get
			{
				return mi_MetaInfoIndex == mk_MetaInfoNames.Length;
			}
		}

		private bool IsLastRow
		{
			get
			{
				return mi_RowIndex == mi_RowCount;
			}
		}

		private bool IsLastValue
		{
			get
			{
				return mi_ValueIndex == mk_ValueNames.Length;
			}
		}
		#endregion

		#region IConfigurationElementReader Members
		public string Name
		{
			get
			{
				switch (me_State)
				{
					case e_State.e_Databases: return DatabaseName;
					case e_State.e_Tables: return TableName;
					case e_State.e_MetaInfos: return mk_MetaInfoNames[mi_MetaInfoIndex];
					case e_State.e_Rows: return ms_RowName;
					case e_State.e_Values: return mk_ValueNames[mi_ValueIndex];
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Each level yields StartElement until its index reaches its count, then EndElement; the
		/// database and table checks also need their name arrays to be loaded.
		/// </summary>
		public e_ConfigurationNodeType Type
		{
			get
			{
				switch (me_State)
				{
					case e_State.e_Databases:
						return !IsLastDatabase ? e_ConfigurationNodeType.StartElement : e_ConfigurationNodeType.EndElement;
					case e_State.e_Tables:
						return !IsLastTable ? e_ConfigurationNodeType.StartElement : e_ConfigurationNodeType.EndElement;
					case e_State.e_MetaInfos:
						return !IsLastMetaInfo ? e_ConfigurationNodeType.StartElement : e_ConfigurationNodeType.EndElement;
					case e_State.e_Rows:
						return !IsLastRow ? e_ConfigurationNodeType.StartElement : e_ConfigurationNodeType.EndElement;
					case e_State.e_Values:
						return !IsLastValue ? e_ConfigurationNodeType.StartElement : e_ConfigurationNodeType.EndElement;
				}
				return e_ConfigurationNodeType.EndElement;
			}
		}
		#endregion

		#region IConfigurationElementReader Members
		public void Open()
		{
			Close();
			// Close runs first, so reopening drops the previous connection and table list; a null
			// connection name uses the provider's default connection.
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
			if (mk_Conn.State != System.Data.ConnectionState.Open)
			{
				mk_Conn.Open();
			}
			// Leaves the reader on the start element of the database.
			Reset();
		}

		/// <summary>
		/// Clears every level index and steps to database index 0.
		/// </summary>
		public bool Reset()
		{
			mi_DatabaseIndex = -1;
			mi_TableIndex = -1;
			mi_MetaInfoIndex = -1;
			mi_RowIndex = -1;
			mi_RowCount = 0;
			mi_ValueIndex = -1;
			return MoveToNextDatabase();
		}

		/// <summary>
		/// Works only on a value node. DBNull yields null, a value of an assignable type passes
		/// through, and any other type goes through Convert.ChangeType. On success the reader moves
		/// to the next column; a failed conversion returns false and stays put.
		/// </summary>
		public bool TryReadValue(System.Type ak_Type, ref object ak_Object)
		{
			if (me_State != e_State.e_Values)
			{
				return false;
			}

			object lk_Value = mk_DataReader.GetValue(mi_ValueIndex);
			if (lk_Value.IsDbNull())
			{
				ak_Object = null;
			}
			else 
			{
				System.Type lk_SourceType = lk_Value.GetType();
				if (lk_SourceType == ak_Type || ak_Type.IsAssignableFrom(lk_SourceType))
				{
					ak_Object = lk_Value;
				}
				else if(!ConvertValue(lk_Value, ak_Type, ref ak_Object))
				{
					return false;
				}
			}
			MoveToNextValue();
			return true;
		}

		private static Boolean ConvertValue(Object ak_Value, System.Type ak_Type, ref Object ak_Object) 
		{
			try 
			{
				ak_Object = Convert.ChangeType(ak_Value, ak_Type);
				return true;
			} 
			catch 
			{
				return false;
			}
		}

		public void Close()
		{
			CloseReader();
			if (mk_Conn != null && mk_Conn.State != System.Data.ConnectionState.Closed)
			{
				mk_Conn.Close();
			}
			mk_Conn = null;
			mk_TableNames = null;
		}

		/// <summary>
		/// The path is taken as a table name; see MoveToTable.
		/// </summary>
		public bool MoveTo(string as_SymbolicPath)
		{
			return MoveToTable(as_SymbolicPath);
		}

		/// <summary>
		/// At each level, a child index of -1 means the current node has not been entered, so the
		/// call descends; otherwise it moves to the next sibling, and past the last sibling it
		/// climbs one level. At the database end element it returns false, which ends the walk.
		/// </summary>
		public bool MoveToNext()
		{
			switch (me_State)
			{
				case e_State.e_Databases:
					if (IsLastDatabase)
					{
						return false;
					}
					else if (mi_TableIndex == -1)
					{
						return MoveToNextTable();
					}
					return MoveToNextDatabase();
				case e_State.e_Tables:
					if (IsLastTable)
					{
						return MoveToNextDatabase();
					}
					else if (mi_MetaInfoIndex == -1)
					{
						return MoveToNextMetaInfo();
					}
					return MoveToNextTable();
				case e_State.e_MetaInfos:
					if (IsLastMetaInfo)
					{
						return MoveToNextTable();
					}
					else if (mi_RowIndex == -1)
					{
						return MoveToNextRow();
					}
					return MoveToNextMetaInfo();
				case e_State.e_Rows:
					if (IsLastRow)
					{
						return MoveToNextMetaInfo();
					}
					else if (mi_ValueIndex == -1)
					{
						return MoveToNextValue();
					}
					return MoveToNextRow();
				case e_State.e_Values:
					if (IsLastValue)
					{
						return MoveToNextRow();
					}
					return MoveToNextValue();
			}
			return false;
		}

		/// <summary>
		/// Moves to the next sibling without descending, so a whole table, grouping or row is
		/// passed over; at the database level it returns false.
		/// </summary>
		public bool Skip()
		{
			switch (me_State)
			{
				case e_State.e_Databases:
					return false;
				case e_State.e_Tables:
					return MoveToNextTable();
				case e_State.e_MetaInfos:
					return MoveToNextMetaInfo();
				case e_State.e_Rows:
					return MoveToNextRow();
				case e_State.e_Values:
					return MoveToNextValue();
			}
			return false;
		}

		public void Dispose()
		{
			Close();
		}
		#endregion
	}
}
