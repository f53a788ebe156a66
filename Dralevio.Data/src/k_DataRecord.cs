/*
 * Represents one row of a SQL Server table described by a k_TableSchema. Field values sit in an
 * array indexed by record field, and dirty flags mark fields changed since the last load. FieldMap
 * links each record field to a schema column, or -1 for none, and every SQL statement is built
 * from it. The row is identified by an integer key, kept in the mapped key field or in mi_Key.
 * Select loads values, the indexers mark changes, and Update and Insert write values and then
 * reload through Select.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using Dralevio.Collections.Specialized;
using Dralevio.Common;


namespace Dralevio.Data
{
	public class k_DataRecord
	{
		/// <summary>
		/// Packs a table hash and a record key into one int: hash 3 and key 5 give (3 &lt;&lt; 16)
		/// ^ 5 = 196613. Only the low 16 bits of the hash survive the shift, and keys above 65535
		/// overlap them, so distinct pairs can collide.
		/// </summary>
		public static int GetKey(int ai_RecordKey, int ai_TableHashCode)
		{
			return (ai_TableHashCode << 16) ^ ai_RecordKey;
		}

		public static int GetKey(int ai_RecordKey, k_TableSchema ak_Schema)
		{
			return (ak_Schema.GetHashCode() << 16) ^ ai_RecordKey;
		}

		public static int GetKey(int ai_RecordKey, string as_TableName)
		{
			return (as_TableName.GetHashCode() << 16) ^ ai_RecordKey;
		}


		#region Constructor

		/// <summary>
		/// Unless ab_ManualSelect is true, every mapped field is loaded at once, and a missing row
		/// raises k_RecordNotFoundException with the table name and key.
		/// </summary>
		public k_DataRecord(int ai_Idx, k_TableSchema ak_Schema, bool ab_ManualSelect)
			: this(ak_Schema)
		{
			SetKey(ai_Idx);

			if (!ab_ManualSelect)
			{
				// initial load
				if (!Select())
				{
					throw new k_RecordNotFoundException(ak_Schema.TableName, _Key);
				}
			}
		}

		public k_DataRecord(k_TableSchema schema)
		{
			if (schema == null)
			{
				throw new ArgumentNullException("schema");
			}

			mk_Schema = schema;
			// One slot per record field, not per schema column; FieldMap decides which column each
			// slot reads and writes.
			mk_Data = new object[FieldMap.Length];
			mk_DirtyFields = new k_BitSet64(0);

			if (mk_Schema.KeyColumnIndex >= 0)
			{
				// Key column of record
				ms_KeyColumn = mk_Schema.Columns[mk_Schema.KeyColumnIndex].ms_Name;
				// The key slot is the record field whose FieldMap entry is the key column; if no
				// field maps to it, IndexOf gives -1 and the key lives in mi_Key while
				// ms_KeyColumn is still set.
				mi_KeyField = Array.IndexOf(FieldMap, mk_Schema.KeyColumnIndex);
			}
			else
			{
				// No key column for record
				mi_KeyField = -1;
			}

			// Key -1 marks a record with no row yet; Insert or a keyed Select replaces it.
			SetKey(-1);

			mr_LastSelect = DateTime.MinValue;
		}

		#endregion Constructor

		#region Schema

		public k_TableSchema Schema
		{
			get
			{
				return mk_Schema;
			}
		}

		public int _Key
		{
			get
			{
				// With a mapped slot the value is unboxed as int, so that slot must hold an int,
				// not DBNull.
				if (mi_KeyField < 0)
				{
					return mi_Key;
				}
				else
				{
					return (int)(mk_Data[mi_KeyField]);
				}
			}
		}

		protected void SetKey(int ai_Idx)
		{
			if (mi_KeyField >= 0)
			{
				mk_Data[mi_KeyField] = ai_Idx;
			}

			mi_Key = ai_Idx;
		}

		public TimeSpan Age
		{
			get
			{
				return (DateTime.UtcNow - mr_LastSelect);
			}
		}

		#endregion Schema

		#region Data element accessor

		public int[] FieldMap
		{
			get
			{
				return mk_Schema.GetFieldMap();
			}
		}

		public object this[int ai_Field]
		{
			get
			{
				return mk_Data[ai_Field];
			}
			set
			{
				// Every write marks the field dirty, even with an unchanged value; CmpNSet avoids
				// that.
				lock (this)
				{
					mk_Data[ai_Field] = value;
					mk_DirtyFields[ai_Field] = true;
				}
			}
		}

		public object this[Enum ae_Field]
		{
			get
			{
				return this[Convert.ToInt32(ae_Field)];
			}
			set
			{
				this[Convert.ToInt32(ae_Field)] = value;
			}
		}

		#endregion

		#region Field status checking

		internal void CleanUp()
		{
			lock (this)
			{
				mk_DirtyFields.Clear();
			}
		}

		// Comparison
		// Set value, when value differs from original only
		public bool CmpNSet(int ai_Field, object ak_Value)
		{
			// Equal values, or two values both reported as DB null by IsDbNull, leave the field
			// and its flag untouched and return false. Otherwise the value goes through ToDbNull
			// and the indexer, which marks it dirty.
			if (Object.Equals(ak_Value, mk_Data[ai_Field]))
			{
				return false;
			}

			if (ak_Value.IsDbNull() && (mk_Data[ai_Field].IsDbNull()))
			{
				return false;
			}

			this[ai_Field] = ak_Value.ToDbNull();

			return true;
		}

		public bool CmpNSet(Enum ae_Field, object ak_Value)
		{
			return CmpNSet(Convert.ToInt32(ae_Field), ak_Value);
		}

		// DBNULL
		// Check if data-element is set to DBNULL
		public bool IsNull(int ai_Field)
		{
			return mk_Data[ai_Field].IsDbNull();
		}

		public bool IsNull(Enum ae_Field)
		{
			return IsNull(Convert.ToInt32(ae_Field));
		}

		// Set to NULL
		public void SetDBNull(int ai_Field)
		{
			this[ai_Field] = DBNull.Value;
		}

		public void SetDBNull(Enum ae_Field)
		{
			SetDBNull(Convert.ToInt32(ae_Field));
		}

		// Defined
		// Check if element is defined by query
		public bool IsDefined(int ai_Field)
		{
			return (mk_Data[ai_Field].IsNotDbNull());
		}

		public bool IsDefined(Enum ae_Field)
		{
			return IsDefined(Convert.ToInt32(ae_Field));
		}

		#endregion Field status checking

		#region Database access methods

		// Select
		// Read record from database
		public bool Select(SqlDataReader ak_Reader, bool ab_Overwrite)
		{
			// HasRows does not advance the reader, so the caller must already have called Read;
			// the current row is the one copied.
			if (!ak_Reader.HasRows || ak_Reader.IsClosed)
			{
				return false;
			}
			lock (this)
			{
				for (int i = 0; i < mk_Data.Length; i++)
				{
					int j = FieldMap[i];
					if (j != -1 && j < mk_Schema.Columns.Length)
					{
						try
						{
							// Without ab_Overwrite, locally changed fields keep their values and
							// only clean fields take the database value.
							if (ab_Overwrite || !mk_DirtyFields[i])
							{
								// Columns are found by name, so their order in the reader does not
								// matter; a missing name throws IndexOutOfRangeException, caught
								// so the field keeps its value.
								mk_Data[i] = ak_Reader[mk_Schema.Columns[j].ms_Name];
							}
						}
						catch (IndexOutOfRangeException)
						{
							// ignore field not existent in database
						}
					}
				}

				if (ms_KeyColumn != null)
				{
					try
					{
						// The key column is required here: its value is unboxed as int, and a
						// missing column becomes a plain Exception.
						SetKey((int)(ak_Reader[ms_KeyColumn]));
					}
					catch (IndexOutOfRangeException)
					{
						throw new Exception("Primary key value missing");
					}
				}

				mr_LastSelect = DateTime.UtcNow;

				if (ab_Overwrite)
				{
					// Only an overwriting load clears all dirty flags; a merging load leaves local
					// changes marked for Update.
					CleanUp();
				}
			}

			return true;
		}

		public bool Select(SqlDataReader ak_Reader, bool ab_Overwrite, params int[] ak_ReaderFields)
		{
			if (ak_ReaderFields.Length == 0)
			{
				return Select(ak_Reader, ab_Overwrite);
			}

			if (!ak_Reader.HasRows || ak_Reader.IsClosed)
			{
				return false;
			}
			lock (this)
			{
				for (int i = 0; i < ak_ReaderFields.Length; i++)
				{
					// Reader column i goes to record field ak_ReaderFields[i]: {4, -1, 2} copies
					// column 0 to field 4 and column 2 to field 2 and skips column 1.
					int j = ak_ReaderFields[i];
					if (j != -1)
					{
						try
						{
							if (ab_Overwrite || !mk_DirtyFields[j])
							{
								mk_Data[j] = ak_Reader[i];
							}
						}
						catch (IndexOutOfRangeException)
						{
							// ignore field not existent in database
						}
					}
				}

				if (ms_KeyColumn != null)
				{
					try
					{
						SetKey((int)(ak_Reader[ms_KeyColumn]));
					}
					catch (IndexOutOfRangeException)
					{
						throw new Exception("Primary key value missing");
					}
				}

				mr_LastSelect = DateTime.UtcNow;

				if (ab_Overwrite)
				{
					CleanUp();
				}
			}

			return true;
		}

		public bool Select(SqlDataReader ak_Reader, bool ab_Overwrite, params Enum[] ak_ReaderFields)
		{
			return Select(ak_Reader, ab_Overwrite, Dralevio.Common.IListExt.ToInt32Array(ak_ReaderFields));
		}

		// Select ( )
		// Read fields form database
		public bool Select(params int[] ak_Fields)
		{
			lock (this)
			{
				// Generate StringList
				var FieldList = new StringBuilder(128);
				var selFields = FieldMap;
				// With a field list, selFields keeps FieldMap entries only for listed fields:
				// FieldMap {0, 2, 5} with fields {1} gives {-1, 2, -1}, so only column 2 is
				// queried.
				if (ak_Fields.Length > 0)
				{
					selFields = new int[FieldMap.Length];
					for (int i = 0; i < selFields.Length; i++)
					{
						selFields[i] = -1;
					}
					foreach (int fieldbits in ak_Fields)
					{
						selFields[fieldbits] = FieldMap[fieldbits];
					}
				}

				foreach (int i in selFields)
				{
					if (i != -1)
					{
						if (FieldList.Length > 0)
						{
							FieldList.Append(", ");
						}
						FieldList.Append(mk_Schema.Columns[i].ms_Name);
					}
				}

				var SQLSelect = new StringBuilder(27 + FieldList.Length + mk_Schema.TableName.Length + ms_KeyColumn.Length);
				SQLSelect.Append("SELECT ");
				SQLSelect.Append(FieldList.ToString());
				SQLSelect.Append(" FROM [");
				SQLSelect.Append(mk_Schema.TableName);
				SQLSelect.Append("] WHERE ");
				SQLSelect.Append(ms_KeyColumn);
				// Table and column names go into the text directly; only the key value is a
				// parameter.
				SQLSelect.Append("=@KeyValue");

				using (k_SqlCon con = new k_SqlCon())
				{
					SqlCommand com = con.CreateCommand(SQLSelect.ToString());
					com.Parameters.AddWithValue("@KeyValue", _Key);
					using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.SingleRow))
					{
						if (reader.Read())
						{
							// Results are read by position, walking slots in the same order used
							// to build the column list, so the n-th selected slot gets the n-th
							// column.
							int count = 0;
							for (int i = 0; i < mk_Data.Length; i++)
							{
								if (selFields[i] != -1)
								{
									mk_Data[i] = reader[count++];
								}
							}

							// A partial load clears only the reloaded flags and leaves Age
							// unchanged; a full load resets Age and clears every flag.
							if (ak_Fields.Length > 0)
							{
								for (int i = 0; i < mk_Data.Length; i++)
								{
									if (selFields[i] != -1)
									{
										mk_DirtyFields[i] = false;
									}
								}
							}
							else
							{
								mr_LastSelect = DateTime.UtcNow;
								CleanUp();
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool Select(Enum[] ak_Fields)
		{
			return Select(Dralevio.Common.IListExt.ToInt32Array(ak_Fields));
		}

		// Fields Check
		public bool HasAnyChanged
		{
			get
			{
				return mk_DirtyFields.HasAnySet;
			}
		}

		public bool IsChanged(int ai_Field)
		{
			return mk_DirtyFields[ai_Field];
		}

		public bool IsChanged(Enum ae_Field)
		{
			return IsChanged(Convert.ToInt32(ae_Field));
		}

		public bool AreAllChanged(params int[] ak_Fields)
		{
			return mk_DirtyFields.AreAllSet(ak_Fields);
		}

		public bool AreAllChanged(Enum[] ak_Fields)
		{
			return AreAllChanged(Dralevio.Common.IListExt.ToInt32Array(ak_Fields));
		}

		public bool IsAnyChanged(params int[] ak_Fields)
		{
			return mk_DirtyFields.IsAnySet(ak_Fields);
		}

		public bool IsAnyChanged(Enum[] ak_Fields)
		{
			return IsAnyChanged(Dralevio.Common.IListExt.ToInt32Array(ak_Fields));
		}

		public bool Update()
		{
			lock (this)
			{
				// With nothing dirty there is nothing to write, and success is reported without
				// touching the database.
				if (mk_DirtyFields.HasNoneSet)
				{
					return true;
				}

				using (k_SqlCon con = new k_SqlCon())
				{
					SqlCommand cmd = con.CreateCommand(null);

					var fields = new StringBuilder(96);
					foreach (int i in mk_DirtyFields.IndexesSet)
					{
						int dbField = FieldMap[i];
						if (dbField != -1)
						{
							object value = mk_Data[i];
							// Null slots and unmapped fields are skipped; DBNull is written as a
							// literal NULL, any other value as a parameter named after its column.
							if (value != null)
							{
								string fName;
								string fQuery;

								if (fields.Length > 0)
								{
									fields.Append(", ");
								}
								fName = mk_Schema.Columns[dbField].ms_Name;

								if (value == DBNull.Value)
								{
									fields.Append(fName);
									fields.Append("=NULL");
								}
								else
								{
									fQuery = "@" + fName;

									fields.Append(fName);
									fields.Append('=');
									fields.Append(fQuery);

									var parameter = cmd.Parameters.AddWithValue(fQuery, value);

									// AnsiString parameters are switched to String, so text is
									// sent as Unicode.
									if (parameter.DbType == System.Data.DbType.AnsiString)
									{
										parameter.DbType = System.Data.DbType.String;
									}
								}
							}
						}
					}

					// If every dirty field was skipped, true is returned without a statement and
					// the dirty flags stay set.
					if (fields.Length == 0)
					{
						return true;
					}

					StringBuilder SQLUpdate = new StringBuilder(26 + fields.Length + ms_KeyColumn.Length + mk_Schema.TableName.Length);

					SQLUpdate.Append("UPDATE [");
					SQLUpdate.Append(mk_Schema.TableName);
					SQLUpdate.Append("] SET ");
					SQLUpdate.Append(fields.ToString());
					SQLUpdate.Append(" WHERE ");
					SQLUpdate.Append(ms_KeyColumn);
					SQLUpdate.Append("=@KeyValue");

					cmd.CommandText = SQLUpdate.ToString();
					cmd.Parameters.AddWithValue("@KeyValue", _Key);

					// After a change, Select() reloads all mapped fields and clears the flags, and
					// its result is not checked; with no affected row, false is returned and the
					// flags stay set.
					if (cmd.ExecuteNonQuery() > 0)
					{
						Select();
						return true;
					}
				}
				return false;
			}
		}

		public bool Insert()
		{
			lock (this)
			{
				using (k_SqlCon con = new k_SqlCon())
				{
					SqlCommand cmd = con.CreateCommand(null);

					var fieldsWrite = new StringBuilder(128);
					var fieldsQuery = new StringBuilder(128);

					// Unlike Update, every mapped non-null field is written, dirty or not, and
					// DBNull goes in as a parameter value.
					for (int i = 0; i < mk_Data.Length; i++)
					{
						int dbField = FieldMap[i];
						if (dbField != -1)
						{
							object value = mk_Data[i];
							if (value != null)
							{
								string fName = mk_Schema.Columns[dbField].ms_Name;
								string fQuery = "@" + fName;

								if (fieldsWrite.Length > 0)
								{
									fieldsWrite.Append(", ");
								}
								fieldsWrite.Append(fName);

								if (fieldsQuery.Length > 0)
								{
									fieldsQuery.Append(", ");
								}
								fieldsQuery.Append(fQuery);

								cmd.Parameters.AddWithValue(fQuery, value);
							}
						}
					}

					StringBuilder SQLInsert = new StringBuilder(59 + mk_Schema.TableName.Length + fieldsWrite.Length + fieldsQuery.Length);

					SQLInsert.Append("INSERT INTO [");
					SQLInsert.Append(mk_Schema.TableName);
					SQLInsert.Append(']');
					if (fieldsQuery.Length > 0)
					{
						SQLInsert.Append(" (");
						SQLInsert.Append(fieldsWrite.ToString());
						SQLInsert.Append(") VALUES (");
						SQLInsert.Append(fieldsQuery.ToString());
						SQLInsert.Append(')');
					}
					else
					{
						SQLInsert.Append(" DEFAULT VALUES");
					}

					SqlParameter par = null;
					// Without a mapped key slot, the key comes back from SCOPE_IDENTITY through an
					// output parameter and is stored by SetKey; with one, the key is written with
					// the other fields.
					if (mi_KeyField < 0)
					{
						SQLInsert.Append("; SELECT @KeyValue=SCOPE_IDENTITY()");
						par = cmd.Parameters.Add("@KeyValue", SqlDbType.Int, 4);
						par.Direction = ParameterDirection.Output;
					}

					cmd.CommandText = SQLInsert.ToString();
					if (cmd.ExecuteNonQuery() > 0)
					{
						if (par != null)
						{
							SetKey((int)(par.Value));
						}
						// True needs both an affected row and a successful reload of the new row.
						if (Select())
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public virtual bool Delete()
		{
			// The key is saved first because a successful delete resets it to -1.
			int OldKey = _Key;
			bool retVal = false;

			lock (this)
			{
				using (k_SqlCon con = new k_SqlCon())
				{
					string SQLDelete = "DELETE FROM [" + mk_Schema.TableName + "] WHERE " + ms_KeyColumn + "=@KeyValue";

					SqlCommand cmd = con.CreateCommand(SQLDelete);
					cmd.Parameters.AddWithValue("@KeyValue", _Key);

					if (cmd.ExecuteNonQuery() > 0)
					{
						SetKey(-1);
						retVal = true;
					}
				}
			}

			// The schema gets the old key whether or not a row was deleted, outside the lock.
			mk_Schema.DeleteRecord(OldKey);
			return retVal;
		}

		#endregion Database access methods

		#region .NET Enties

		public override bool Equals(Object ak_DataRecordObj)
		{
			if (this == ak_DataRecordObj)
			{
				return true;
			}

			if ((ak_DataRecordObj as k_DataRecord) == null)
			{
				return false;
			}

			// Records are equal when they share a schema and the current key, whatever their field
			// values.
			return Object.Equals(mk_Schema, ((k_DataRecord)ak_DataRecordObj).mk_Schema) && (_Key == ((k_DataRecord)ak_DataRecordObj)._Key);
		}

		public override int GetHashCode()
		{
			// The hash follows the current key, so it changes whenever SetKey runs.
			return GetKey(_Key, mk_Schema);
		}

		#endregion .NET Entries


		#region MultiThread - Simple Data Transfer Cacheing
		// Supports value transfer beetween threads. One value is kept per name.

		public void WriteToCache(string name, object value)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("'name' is null or empty");
			}

			// This locks mk_Data rather than this, so cache access does not wait on Select, Update
			// or the indexer.
			lock (mk_Data) // Sync objects
			{
				if (cache == null)
				{
					cache = new Tuple<string, object>[] { new Tuple<string,object>(name, value) };
				}
				else
				{
					// A linear search replaces an existing name's value; a new name grows the
					// array by one and copies the old entries.
					for (int i = 0; i < cache.Length; i++)
					{
						if (cache[i].Item1 == name)
						{
							cache[i] = new Tuple<string, object>(name, value);
							return;
						}
					}

					Tuple<string, object>[] oldCache = cache;
					cache = new Tuple<string, object>[oldCache.Length + 1];
					for (int i = 0; i < oldCache.Length; i++)
					{
						cache[i] = oldCache[i];
					}
					cache[oldCache.Length] = new Tuple<string, object>(name, value);
				}
			}
		}

		public object ReadFromCache(string name, object defValue)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("'name' is null or empty");
			}

			lock (mk_Data) // Sync objects
			{
				if (cache == null)
				{
					return defValue;
				}
				for (int i = 0; i < cache.Length; i++)
				{
					if (cache[i].Item1 == name)
					{
						// A stored null comes back as null; defValue is used only for a name never
						// written.
						return cache[i].Item2;
					}
				}
				return defValue;
			}
		}

		/// <summary>
		/// Value to transfer between threads
		/// </summary>
		private Tuple<string, object>[] cache = null;

		#endregion


		#region Variables

		/// <summary>
		/// Column name of key in table. The first value found
		/// is used.
		/// </summary>
		internal string ms_KeyColumn;

		/// <summary>
		/// Index of requested key column. -1 if any other.
		/// </summary>
		protected int mi_KeyField;

		/// <summary>
		/// Record key value. Only used, if key-field is not present
		/// in table.
		/// </summary>
		private int mi_Key;

		/// <summary>
		/// Schema definition of record.
		/// </summary>
		protected k_TableSchema mk_Schema;

		/// <summary>
		/// Time when last select was performed.
		/// </summary>
		protected DateTime mr_LastSelect;

		/// <summary>
		/// Contents of fields in record
		/// </summary>
		private object[] mk_Data;

		/// <summary>
		/// Status flags of fields in record
		/// </summary>
		private k_BitSet64 mk_DirtyFields;

		#endregion Variables
	}
}
