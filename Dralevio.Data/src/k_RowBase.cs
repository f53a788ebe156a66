/*
 * Generic base class for row objects. Each instance wraps a k_DataRecord bound to its table's
 * k_TableSchema and passes field access, change tracking, Select, Update, Insert and Delete on to
 * it. The static loaders first look for a row in the schema's record cache by key; otherwise they
 * create a TRecord, fill it and add it to the cache, all under a lock on the schema object. The T
 * : k_RowBase<T>, new() constraint lets these static methods create derived row types. When a
 * table's cache size is 0, GetRecord always returns null, so every load builds a new object.
 */
using System;
using System.Data.SqlClient;

namespace Dralevio.Data
{
	/// <summary>
	/// Baza za sve DB table.
	/// </summary>
	/// <typeparam name="T">Instanca klase.</typeparam>
	public class k_RowBase<T>: IRowBase where T: k_RowBase<T>, new ()
	{
		/// <summary>
		/// Skladište podataka zapisa.
		/// </summary>
		protected k_DataRecord mk_Storage;

		/// <summary>
		/// Pribavi zapis određenog indeksa. Bacati exceptione.
		/// </summary>
		/// <typeparam name="TRecord">Tip zapisa.</typeparam>
		/// <param name="ai_Idx">Indeks zapisa.</param>
		/// <param name="tableName">Tabela.</param>
		/// <param name="enumFieldType">Tip enumeratora za polja u zapisu tabele.</param>
		/// <param name="reload">Da li da rekonstruišemo zapis iako je keširan.</param>
		/// <returns>PribavljeniI zapis.</returns>
		protected static TRecord LoadThrow<TRecord>(int ai_Idx, string tableName,
			Type enumFieldType, bool reload = false)
			where TRecord: T, new ()
		{
			return LoadFromCacheOrCreate<TRecord>(ai_Idx, tableName, enumFieldType, reload, throwEx: true);
		}

		/// <summary>
		/// Shared by LoadThrow and TryLoad. A cache hit returns the cached object, re-read only
		/// when reload is set. A miss builds a new TRecord, selects it and caches it, or returns
		/// null if TrySelect reports that the row was not found.
		/// </summary>
		private static TRecord LoadFromCacheOrCreate<TRecord>(int ai_Idx,
			string tableName, Type enumFieldType, bool reload, bool throwEx)
			where TRecord: T, new ()
		{
			k_TableSchema k_Schema;
			TRecord k_Record;

			k_Schema = k_SchemaCache.GetSchema(tableName, enumFieldType);

			lock (k_Schema)
			{
				// The cache stores IRowBase, so a different row type cached for the same table
				// would fail this cast with InvalidCastException.
				k_Record = (TRecord) k_Schema.GetRecord(ai_Idx);

				if (k_Record == null)
				{
					// Select below reads mk_Storage.Schema, so the parameterless constructor of
					// TRecord must set mk_Storage through one of the protected constructors.
					k_Record = new TRecord ();

					// Select locks the same schema again, which Monitor allows on the same thread.
					// Because the key is not cached here, Select takes its miss branch and binds
					// the new storage to ai_Idx.
					if (throwEx)
						k_Record.Select(ai_Idx, true);
					else
						if (!k_Record.TrySelect (ai_Idx, true))
							return default (TRecord);

					// Select has already added the record, so this second add only replaces the
					// entry under the same key.
					k_Schema.AddRecord(k_Record);
				}
				else if (reload)
					k_Record.mk_Storage.Select(new int[] { });

				return k_Record;
			}
		}


		/// <summary>
		/// Returns null instead of throwing when the row is not found; nothing is cached in that
		/// case.
		/// </summary>
		protected static TRecord TryLoad<TRecord>(int ai_Idx, string tableName,
			Type enumFieldType, bool reload = false)
			where TRecord: T, new ()
		{
			return LoadFromCacheOrCreate<TRecord>(ai_Idx, tableName, enumFieldType, reload, throwEx: false);
		}

		/// <summary>
		/// Builds or refreshes a row from a data reader that the caller has already positioned.
		/// ai_Idx is used only for the cache lookup, and this method never advances the reader.
		/// </summary>
		public static TRecord Load<TRecord>(int ai_Idx, string tableName,
			Type enumFieldType,
			SqlDataReader ak_DataReader, params int[] ak_ReaderFields)
			where TRecord: T, new ()
		{
			k_TableSchema k_Schema;

			k_Schema = k_SchemaCache.GetSchema(tableName, enumFieldType);

			lock (k_Schema)
			{
				TRecord k_Record = (TRecord) k_Schema.GetRecord(ai_Idx);

				if (k_Record == null)
				{
					k_Record = new TRecord ();
					// The new record is added under its own _Key after filling, not under ai_Idx.
					k_Record.mk_Storage.Select(ak_DataReader, true,
						ak_ReaderFields);
					k_Schema.AddRecord(k_Record);
				}
				else
					k_Record.mk_Storage.Select(ak_DataReader, false,
						ak_ReaderFields);

				return k_Record;
			}
		}

		#region Konstruktori

		/// <summary>
		/// Inicijalizuju se atributi.
		/// </summary>
		/// <param name="tableName">Naziv tabele.</param>
		/// <param name="enumType">Tip enumeratora.</param>
		protected k_RowBase(string tableName, Type enumType)
		{
			// The schema is fetched, or built with a database query on first use, before the
			// storage is created, so constructing any row object can open a connection.
			mk_Storage = new k_DataRecord(
				k_SchemaCache.GetSchema(tableName, enumType));
		}

		/// <summary>
		/// Inicijalizuju se atributi za zapis sa datim indeksom.
		/// </summary>
		/// <param name="tableName">Naziv tabele.</param>
		/// <param name="enumType">Tip enumeratora.</param>
		protected k_RowBase(int idx, string tableName, Type enumType)
		{
			// Binds the storage to the given index; the record is not added to the schema cache
			// here.
			mk_Storage = new k_DataRecord(idx,
				k_SchemaCache.GetSchema(tableName, enumType), false);
		}

		#endregion

		//---------------------------------------------------------------------
		// Javne metode.
		//---------------------------------------------------------------------

		/// <summary>
		/// Ključ koji jedinstveno identifikuje redove u tabeli.
		/// </summary>
		public object _Key
		{
			get
			{
				// Taken from the storage; this is the key under which AddRecord caches the object.
				return mk_Storage._Key;
			}
		}

		/// <summary>
		/// Dohvata šema informacije o tabeli koje drži objekat.
		/// </summary>
		/// <returns>Šema informacije o tabeli koje drži objekat.</returns>
		public k_TableSchema GetStorageSchema()
		{
			return mk_Storage.Schema;
		}

		/// <summary>
		/// Ne implementiran.
		/// </summary>
		public void New()
		{
		}

		/// <summary>
		/// Pokusava da popuni polja zapisa sa vrednostima iz tabele za dati ID.
		/// Popunice samo ako tabela vec ne sadrzi odradjene objekte.
		/// </summary>
		/// <param name="ai_Idx">Indeks koji predstavlja ID objeka.</param>
		public void Select(int ai_Idx)
		{
			// The public form never reloads an already cached row.
			Select(ai_Idx, false);
		}

		/// <summary>
		/// Pokusava da popuni polja zapisa sa vrednostima iz tabele za dati ID.
		/// </summary>
		/// <param name="ai_Idx">Indeks koji predstavlja ID objeka</param>
		/// <param name="ab_Reload">Popuniti polja sa informacijama iz baze.</param>
		protected void Select(int ai_Idx, bool ab_Reload)
		{
			// On a cache miss, which is every call when the cache size is 0, this object is
			// rebound to ai_Idx and cached. On a hit, this object shares the storage of the
			// cached row object; only ab_Reload re-reads that storage.
			k_TableSchema k_Schema = GetStorageSchema();

			lock (k_Schema)
			{
				IRowBase lk_Cached = k_Schema.GetRecord(ai_Idx);
				if (lk_Cached == null)
				{
					// TrySelect treats a k_RecordNotFoundException raised by this call chain as
					// "not found".
					if (k_Schema.GetRecord(_Key) == this)
						k_Schema.DeleteRecord(_Key);
					mk_Storage = new k_DataRecord(ai_Idx, k_Schema, false);
					// Added after the storage is replaced, so the cache key is the newly bound
					// record's _Key.
					k_Schema.AddRecord(this);
					return;
				}

				mk_Storage = ((k_RowBase<T>) lk_Cached).mk_Storage;
				if (ab_Reload)
					mk_Storage.Select(new int[] { });
			}
		}

		public bool TrySelect(int ai_Idx)
		{
			return TrySelect(ai_Idx, false);
		}

		/// <summary>
		/// Only k_RecordNotFoundException becomes false; any other failure, such as a SqlException,
		/// propagates.
		/// </summary>
		public bool TrySelect(int ai_Idx, bool ab_Reload)
		{
			try
			{
				Select(ai_Idx, ab_Reload);
			}
			catch (k_RecordNotFoundException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Postavlja zadatu vrednost kao vrednost datog polja, i vraća TRUE.
		/// Ako je zadata vrednost ista kao vrednost polja na objektu, vraća
		/// FALSE i ne menja vrednost polja.
		/// </summary>
		/// <param name="ai_Field">
		/// Polje čija se vrednost treba postaviti.
		/// </param>
		/// <param name="ak_Value">Vrednost koja se postavlja.</param>
		/// <returns>
		/// TRUE - ako je zadata vrednost različita od vrednosti data polja.
		/// FALSE - ako je zadata vrednost ISTA kao vrednost datog polja.
		/// </returns>
		public bool CmpNSet(int ai_Field, object ak_Value)
		{
			// The comparison and assignment both happen in the storage, so the change flags used
			// by Update stay in step.
			return mk_Storage.CmpNSet(ai_Field, ak_Value);
		}

		/// <summary>
		/// Postavlja zadatu vrednost kao vrednost datog polja, i vraća TRUE.
		/// Ako je zadata vrednost ista kao vrednost polja na objektu, vraća
		/// FALSE i ne menja vrednost polja.
		/// </summary>
		/// <param name="ae_Field">Polje čija se vrednost treba postaviti.</param>
		/// <param name="ak_Value">Vrednost koja se postavlja.</param>
		/// <returns>
		/// TRUE - ako je zadata vrednost različita od vrednosti date polja.
		/// FALSE - ako je zadata vrednost ISTA kao vrednost datog polja.
		/// </returns>
		public bool CmpNSet(Enum ae_Field, object ak_Value)
		{
			return mk_Storage.CmpNSet(ae_Field, ak_Value);
		}

		/// <summary>
		/// Postavljanje određenog polja na DB NULL.
		/// </summary>
		/// <param name="ai_Field">Polje čija vrednost treba biti null.</param>
		public void SetDBNull(int ai_Field)
		{
			mk_Storage.SetDBNull(ai_Field);
		}

		/// <summary>
		/// Postavljanje određenog polja na DB NULL.
		/// </summary>
		/// <param name="ae_Field">Polje čija vrednost treba biti null.</param>
		public void SetDBNull(Enum ae_Field)
		{
			mk_Storage.SetDBNull(ae_Field);
		}

		/// <summary>
		/// Da li polje sadrži vrednost DB null?
		/// </summary>
		/// <param name="ai_Field">Polje čiju vrednost treba ispitati.</param>
		/// <returns>
		/// TRUE - polje sadrži vrednost DB null.
		/// FALSE - polje ne sadrži vrednost DB null.
		/// </returns>
		public bool IsDBNull(int ai_Field)
		{
			// Delegates to the storage's IsNull; the int and Enum overloads name the same field in
			// two ways.
			return mk_Storage.IsNull(ai_Field);
		}

		/// <summary>
		/// Da li polje sadrži vrednost DB null?
		/// </summary>
		/// <param name="ae_Field">Polje čiju vrednost treba ispitati.</param>
		/// <returns>
		/// TRUE - polje sadrži vrednost DB null.
		/// FALSE - polje ne sadrži vrednost DB null.
		/// </returns>
		public bool IsDBNull(Enum ae_Field)
		{
			return mk_Storage.IsNull(ae_Field);
		}

		/// <summary>
		/// Pribavlja sve informacije o zapisu iz tabele.
		/// </summary>
		/// <returns>
		/// TRUE - specificirani zapis je validan i pribavljena je svaka kolona
		/// zapisa iz tabele.
		/// FALSE - specificirani zapis nije validan i nisu osvežene nikakve
		/// informacije.
		/// </returns>
		public bool Select()
		{
			// The empty array is the same field list that the reload paths use.
			return mk_Storage.Select(new int[] { });
		}

		/// <summary>
		/// Pribavlja informacije o specificiranim kolonama zapisa.
		/// </summary>
		/// <param name="ak_Fields">
		/// Kolone čije informacije treba da budu pribavljene.
		/// </param>
		/// <returns>
		/// TRUE - specificirani zapis je validan i pribavljene su sve specificirane kolone.
		/// FALSE - specificirani zapis nije validan i nisu osvežene nikakve informacije.
		/// </returns>
		public bool Select(params Enum[] ak_Fields)
		{
			return mk_Storage.Select(ak_Fields);
		}

		/// <summary>
		/// Da li se neko polje promenilo od poslednjeg select-a?
		/// </summary>
		public bool HasAnyChanged
		{
			get
			{
				return mk_Storage.HasAnyChanged;
			}
		}

		/// <summary>
		/// Da li se specificirano polje promenilo od poslednjeg select-a?
		/// </summary>
		/// <param name="ai_Field">
		/// Polje čija se vrednost ispituje.
		/// </param>
		/// <returns>
		/// TRUE - polje se promenilo.
		/// FALSE - polje se nije promenilo.
		/// </returns>
		public bool IsChanged(int ai_Field)
		{
			return mk_Storage.IsChanged(ai_Field);
		}

		/// <summary>
		/// Da li se specificirano polje promenilo od poslednjeg select-a?
		/// </summary>
		/// <param name="ae_Field">
		/// Polje čija se vrednost ispituje.
		/// </param>
		/// <returns>
		/// TRUE - polje se promenilo.
		/// FALSE - polje se nije promenilo.
		/// </returns>
		public bool IsChanged(Enum ae_Field)
		{
			return mk_Storage.IsChanged(ae_Field);
		}

		/// <summary>
		/// Da li se bilo koje specificirano polje promenilo u odnosu na zadnji
		/// "select"?
		/// </summary>
		/// <param name="ak_Fields">Polja koja treba ispitati.</param>
		/// <returns>
		/// TRUE ako se bilo koje polje promenilo u odnosu na vrednosti polja
		/// koje postoje u objektu.
		/// FALSE ako se nijedno specificirano polje nije promenilo u odnosu na
		/// polja koja postoje u objektu.
		/// </returns>
		public bool AreAllChanged(params Enum[] ak_Fields)
		{
			// Both field checks are answered by the storage, which keeps the change state since
			// the last select.
			return mk_Storage.AreAllChanged(ak_Fields);
		}

		/// <summary>
		/// Da li se svako od prosleđenih polja promenilo u odnosu na zadnji
		/// "select"?
		/// </summary>
		/// <param name="ak_Fields">Polja koja treba ispitati.</param>
		/// <returns>
		/// TRUE ako se bilo koje polje promenilo u odnosu na vrednosti polja koje
		/// postoje u objektu.
		/// FALSE ako se nijedno polje nije promenilo u odnosu na polja koja
		/// postoje u objektu.
		/// </returns>
		public bool IsAnyChanged(params Enum[] ak_Fields)
		{
			return mk_Storage.IsAnyChanged(ak_Fields);
		}

		/// <summary>
		/// Update-uje promenjene kolone u datom zapisu iz objekta u tabelu u
		/// bazi.
		/// </summary>
		/// <returns>
		/// TRUE - data promena je uspešno izvršena u skladu sa ostalim
		/// ograničenjima.
		/// FALSE - promenjene kolone nisu specificirane, zapis nije validan,
		/// nema izmena, itd.
		/// </returns>
		/// <exception cref="SqlException">
		/// Error may be related to:
		/// - cannot open database requested to login; i.e. wrong user/password
		/// - table or column does not exist
		/// - value can't be updated, caused by a trigger
		/// - column doesn't allow nulls
		/// - same PK violation - caused by a trigger (e.g. calling select or
		/// inserting into the same table) (?)
		/// </exception>
		public bool Update()
		{
			// Writes through the storage; this object remains in the schema cache as it was.
			return mk_Storage.Update();
		}

		/// <summary>
		/// Briše informacije koje predstavlja ovaj objekat iz DB.
		/// </summary>
		/// <returns>
		/// TRUE - objekat koji se briše je validan, i BCP je izvršio brisanje
		/// informacija iz baze.
		/// FALSE - objekat koji se "briše" nije validan.
		/// </returns>
		public virtual bool Delete()
		{
			return mk_Storage.Delete();
		}

		/// <summary>
		/// Upisuje u database ono što je u zapisu setovano.
		/// </summary>
		/// <returns>True ili false u zavisnosti da li polja nisu bila validna.</returns>
		public bool Insert()
		{
			// Only a successful insert is cached, and _Key is read after the insert, so the object
			// is stored under the key that Insert produced.
			var success = mk_Storage.Insert();

			if (success)
			{
				mk_Storage.Schema.AddRecord(this);
			}

			return success;
		}

		/// <summary>
		/// <see cref="Object.Equals(object)"/>
		/// </summary>
		public override bool Equals(object obj)
		{
			// A reference check comes first, and then equality falls back to the storages.
			if (this == obj)
				return true;

			// An object built on a different T fails this cast and compares unequal.
			var right = obj as k_RowBase<T>;

			if (right == null)
				return false;

			return Object.Equals(this.mk_Storage, right.mk_Storage);
		}

		/// <summary>
		/// <see cref="Object.GetHashCode"/>
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes the storage, which matches Equals comparing the storages.
			return this.mk_Storage.GetHashCode();
		}
	}
}
