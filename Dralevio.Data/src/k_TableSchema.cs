/*
 * Describes one database table and holds its row cache. The constructor asks the server for the
 * result schema of an empty query, finds the single int primary key, and maps an enum of field
 * names to column positions. Records are cached by primary key up to MaxCacheCount; a count of 0
 * disables the cache, so GetRecord returns null and AddRecord ignores records. Building a schema
 * runs a query through k_SqlCon, and k_SchemaCache builds at most one schema per table. Equality
 * and hashing are based on the table name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Dralevio.Data
{
	/// <summary>
	/// Identifikaciše tabelu - sqlTable.
	/// </summary>
	public class k_TableSchema
	{
		/// <summary>
		/// Sken informacije o koloni.
		/// </summary>
		public struct r_ColumnInfo
		{
			/// <summary>
			/// Kolona - xsu_ColumnName.
			/// </summary>
			public string ms_Name;

			/// <summary>
			/// Tip podatka kolone - System.Data.DbType.
			/// </summary>
			public Type mk_DataType;

			/// <summary>
			/// Da li je dozvoljena prazna vrenonost.
			/// </summary>
			public bool mb_AllowDBNull;

			/// <summary>
			/// Da li je kolona ključ.
			/// </summary>
			public bool mb_IsKey;

			/// <summary>
			/// Da li je kolona identitet.
			/// </summary>
			public bool mb_Identity;

			/// <summary>
			/// Da li je PK kolona auto increment.
			/// </summary>
			public bool mb_AutoIncrement;
		}

		/// <summary>
		/// <see cref="MaxCacheCount"/>
		/// </summary>
		private int mi_MaxCacheCount;

		/// <summary>
		/// Sluzi podrazumevao konstruktor.
		/// </summary>
		/// <param name="as_TableName">Ime tabele.</param>
		/// <param name="enumFieldType">Tip enumeratora kolona.</param>
		public k_TableSchema(string as_TableName, Type enumFieldType)
			: this(as_TableName, enumFieldType, 0)
		{
		}

		/// <summary>
		/// Konstruktor za keširanje.
		/// </summary>
		/// <param name="as_TableName">Ime tabele.</param>
		/// <param name="enumFieldType">Tip enumeratora kolona.</param>
		/// <param name="ai_MaxCacheCount">Maksimalna velicina.</param>
		/// <param name="ab_CacheEnabled">Da li se želi keširanje.</param>
		public k_TableSchema(string as_TableName, Type enumFieldType,
			int ai_MaxCacheCount, bool ab_CacheEnabled)
			: this(as_TableName, enumFieldType,
				ab_CacheEnabled ? ai_MaxCacheCount : 0)
		{
		}

		/// <summary>
		/// Konstruktor za keširanje.
		/// </summary>
		/// <param name="as_TableName">Ime tabele.</param>
		/// <param name="enumFieldType">Tip enumeratora kolona.</param>
		/// <param name="ai_MaxCacheCount">Maksimalna velicina.</param>
		public k_TableSchema(string as_TableName, Type enumFieldType,
			int ai_MaxCacheCount)
		{
			// Zero is allowed and means no caching; the other constructors reach here with 0 when
			// caching is off.
			if (ai_MaxCacheCount < 0)
				throw new ArgumentException(
					"Maximal record count must be non-negative",
					"ai_MaxCacheCount");

			mi_MaxCacheCount = ai_MaxCacheCount;
			ms_TableName = as_TableName;
			// Runs a database query, so constructing a schema needs an open connection from
			// k_TransactionManager.
			mk_Columns = ReadColumns(as_TableName);

			// -1 stays as the result for a table without a key column, and such tables are
			// accepted.
			mi_KeyColumn = -1;
			for (int i = 0; i < mk_Columns.Length; i++)
				if (mk_Columns[i].mb_IsKey)
				{
					// Only int keys are supported, matching the int indexes used by the row
					// loaders.
					if (mk_Columns[i].mk_DataType != typeof(int))
						throw new Exception("Primary key is of wrong type");

					// A second key column means a composite key, which is rejected.
					if (mi_KeyColumn >= 0)
						throw new Exception("Combined primary keys not " +
							"supported");

					mi_KeyColumn = i;
				}

			mk_Records = new Dictionary<object,IRowBase>();
			// Must run after mk_Columns is set, because LoadFieldMap matches enum names against
			// it.
			mk_FieldMaps = LoadFieldMap(enumFieldType);
		}

		//---------------------------------------------------------------------
		// Javne metode.
		//---------------------------------------------------------------------

		/// <summary>
		/// Ime tabele.
		/// </summary>
		public string TableName
		{
			get
			{
				return ms_TableName;
			}
		}

		/// <summary>
		/// Redni broj ključa.
		/// </summary>
		public int KeyColumnIndex
		{
			get
			{
				return mi_KeyColumn;
			}
		}

		/// <summary>
		/// Kolone.
		/// </summary>
		public r_ColumnInfo[] Columns
		{
			get
			{
				return mk_Columns;
			}
		}

		/// <summary>
		/// Gets/sets value indicating the maximal number of records to cache.
		/// </summary>
		public int MaxCacheCount
		{
			get
			{
				return mi_MaxCacheCount;
			}

			set
			{
				// Lowering the limit does not evict anything. With fewer free slots, AddRecord
				// only replaces existing keys, and setting it to 0 makes GetRecord return null
				// even though the records remain.
				if (value < 0)
					throw new ArgumentException(
						"Maximal record count must be non-negative", "MaxCacheCount");

				mi_MaxCacheCount = value;
			}
		}

		/// <summary>
		/// Gets value indicating whether the cache has the maximal number of
		/// elements.
		/// </summary>
		/// <value>
		/// <c>true</c> if the cache has reached the maximal number of elements;
		/// otherwise, <c>false</c>.
		/// </value>
		public bool IsCacheOverflowed
		{
			get
			{
				lock (mk_Records)
				{
					// For example, with a limit of 3 and 3 cached records this is true; with a
					// limit of 0 it is always false, because caching is off.
					return MaxCacheCount > 0 &&
						mk_Records.Count >= MaxCacheCount;
				}
			}
		}

		/// <summary>
		/// Dohvata niz u koji se građe naš generički objekat enumeratora, a
		/// koji je precizno formatiran za rad sa Strore Procedurama. Indeksi u
		/// nizu odgovaraju vrednostima polja u tabeli, vrednsoti u nizu su tipa
		/// System.Int32.
		/// </summary>
		/// <returns>Integer niz sa indeksima polja tabele.</returns>
		public int[] GetFieldMap()
		{
			// Returns the internal array itself, so a caller that changes it changes the mapping
			// for every user of this schema.
			return mk_FieldMaps;
		}

		//---------------------------------------------------------------------
		// Privatne metode.
		//---------------------------------------------------------------------

		/// <summary>
		/// SQL server se pita koje kolone tabela sadrži. Informacije se
		/// dobijaju u tabeli-skenu tabele, koju generiše server.
		/// </summary>
		/// <param name="as_TableName">Ime tabele.</param>
		/// <returns>Niz kolona koji sadrži sve kolone tabele.</returns>
		private static r_ColumnInfo[] ReadColumns(string as_TableName)
		{
			DataTable k_Table = null;

			// The using block makes sure CloseConnection runs even if the query throws.
			using (k_SqlCon k_Con = new k_SqlCon())
			{
				// TOP 0 returns no rows, and KeyInfo makes the schema table include key
				// information. Doubling ']' keeps the name a single bracketed identifier, so "a]b"
				// becomes "[a]]b]", "dbo.T" becomes the one identifier "[dbo.T]", and null becomes
				// "[]".
				using (SqlDataReader k_Reader =
					k_Con.CreateCommand("SELECT TOP 0 * FROM [" +
						(as_TableName ?? "").Replace("]", "]]") + "]").
					ExecuteReader(CommandBehavior.KeyInfo))
				{
					// GetSchemaTable returns one row per result column, in column order.
					k_Table = k_Reader.GetSchemaTable();
				}
			}

			// These are the standard column names of the SqlDataReader schema table.
			DataColumn k_Name = k_Table.Columns["ColumnName"];
			DataColumn k_IsKey = k_Table.Columns["IsKey"];
			DataColumn k_Type = k_Table.Columns["DataType"];
			DataColumn k_AllowNull = k_Table.Columns["AllowDBNull"];
			DataColumn k_AutoIncrement = k_Table.Columns["IsAutoIncrement"];
			DataColumn k_Identity = k_Table.Columns["IsIdentity"];

			r_ColumnInfo[] ak_Columns = new r_ColumnInfo[k_Table.
					Rows.Count];

			for (int i = 0; i < ak_Columns.Length; i++)
			{
				DataRow k_Row = k_Table.Rows[i];
				// The casts expect each of these fields to hold a value; a DBNull would throw
				// InvalidCastException.
				ak_Columns[i].mb_IsKey = (bool)k_Row[k_IsKey];
				ak_Columns[i].ms_Name = (string)k_Row[k_Name];
				ak_Columns[i].mb_AllowDBNull = (bool)k_Row[k_AllowNull];
				ak_Columns[i].mk_DataType = (Type)k_Row[k_Type];
				ak_Columns[i].mb_AutoIncrement = (bool)k_Row[k_AutoIncrement];
				ak_Columns[i].mb_Identity = (bool)k_Row[k_Identity];
			}

			return ak_Columns;
		}

		/// <summary>
		/// Kreira int[] koji za index ima enum.index za naš generički objekat.
		/// Vrednost za indeks u nizu predstavlja redni broj kolone tabele u
		/// bazi. Ako nema odgovarajuće kolone u tabeli u bazi za neke od
		/// pokazivača iz nabrojivog tipa koji se sreće u nizu,
		/// index = - 1.
		/// Ova funkcija veoma intenzivno koristi pristup refleksiji kako iz
		/// (s_ReadColumns) tako i za Enum.
		/// </summary>
		/// <param name="ak_EnumType">naš generički Enumerator objekat.</param>
		/// <returns>child = d odgovarajućih pokazivača.</returns>
		private int[] LoadFieldMap(Type ak_EnumType)
		{
			// The map is indexed by the numeric enum value, so enum values are expected to run 0
			// to n-1. A column whose value falls outside that range throws
			// IndexOutOfRangeException, which is not caught below.
			int[] k_Fields = new int[Enum.GetValues(ak_EnumType).Length];

			for (int i = 0; i < k_Fields.Length; i++)
				k_Fields[i] = - 1;

			for (int i = 0; i < mk_Columns.Length; i++)
				try
				{
					r_ColumnInfo k_Data = mk_Columns[i];

					// Only key columns that are also identity columns are skipped. For example, an
					// enum {Id, Name, Price} over columns Id (key, identity), Name and Price gives
					// the map [-1, 1, 2].
					if (!k_Data.mb_IsKey || !k_Data.mb_Identity)
						k_Fields[(int)Enum.Parse(ak_EnumType, k_Data.ms_Name,
							true)] = i;
				}
				catch (ArgumentException)
				{
				}

			return k_Fields;
		}

		/// <summary>
		/// Dohvata specificirani objekat zapisa sa prosleđenim ključem.
		/// </summary>
		/// <param name="ak_Key">Ključ.</param>
		/// <returns>Specificirani objekat zapisa.</returns>
		public IRowBase GetRecord(object ak_Key)
		{
			// With caching off, every lookup misses without taking the lock.
			if (mi_MaxCacheCount == 0)
				return null;

			IRowBase k_Result = null;

			lock (mk_Records)
			{
				mk_Records.TryGetValue(ak_Key, out k_Result);
			}

			return k_Result;
		}

		/// <summary>
		/// Dodaje zapis u kolekciju svih zapisa.
		/// </summary>
		/// <param name="ak_Record">Specificirani zapis.</param>
		public void AddRecord(IRowBase ak_Record)
		{
			// With caching off, records are never stored.
			if (mi_MaxCacheCount == 0)
				return;

			lock (mk_Records)
			{
				// Once the cache is full, new keys are silently dropped while existing keys are
				// still replaced. For example, with a limit of 2 and keys 1 and 2 cached, adding 3
				// is ignored but adding 1 again replaces it.
				if (mk_Records.Count < mi_MaxCacheCount ||
					mk_Records.ContainsKey(ak_Record._Key))
					mk_Records[ak_Record._Key] = ak_Record;
			}
		}

		/// <summary>
		/// Updateuje specificirani zapis ako postoji.
		/// Interesantno je da ova funkcija uopšte nema implementaciju.
		/// </summary>
		/// <param name="ak_Key">Ključ.</param>
		public void UpdateRecord(object ak_Key)
		{
			lock (mk_Records)
			{
			}
		}

		/// <summary>
		/// Briše specificirani zapis ako postoji.
		/// </summary>
		/// <param name="ak_Key">Primarni ključ.</param>
		public void DeleteRecord(object ak_Key)
		{
			lock (mk_Records)
			{
				// Removing a key that is not present does nothing.
				mk_Records.Remove(ak_Key);
			}
		}

		/// <summary>
		/// Briše sve zapise.
		/// </summary>
		public void ClearRecords()
		{
			lock (mk_Records)
			{
				mk_Records.Clear();
			}
		}

		/// <summary>
		/// <see cref="Object.GetHashCode"/>
		/// </summary>
		public override int GetHashCode()
		{
			// Equal schemas always share a table name, so this hash is consistent with Equals.
			return ms_TableName.GetHashCode();
		}

		/// <summary>
		/// <see cref="Object.Equals(object)"/>
		/// </summary>
		public override bool Equals(object obj)
		{
			k_TableSchema k_Right = obj as k_TableSchema;

			if (k_Right == null)
				return false;

			if (this == obj)
				return true;

			// Besides the name, equal schemas must agree on the key column and the cache limit.
			return ms_TableName == k_Right.ms_TableName &&
				mi_KeyColumn == k_Right.mi_KeyColumn
				&& mi_MaxCacheCount == k_Right.mi_MaxCacheCount;
		}

		/// <summary>
		/// Ime tabele.
		/// </summary>
		private readonly string ms_TableName;

		/// <summary>
		/// Indeks kolone koja predstavlje ključ
		/// -1 - Ako nema ključa u tabeli.
		/// </summary>
		private readonly int mi_KeyColumn;

		/// <summary>
		/// Kolone.
		/// </summary>
		private readonly r_ColumnInfo[] mk_Columns;

		/// <summary>
		/// Niz sa indeksima kolona.
		/// </summary>
		private readonly int[] mk_FieldMaps;

		/// <summary>
		/// Keširani zapisi za datu tabelu.
		/// </summary>
		private readonly Dictionary<object,IRowBase> mk_Records;
	}
}
