/*
 * Process-wide, lazily created singleton that maps table names to k_TableSchema objects. It also
 * holds per-table cache settings, which are read only when a table's schema is first built.
 * GetSchema checks the schema dictionary under a lock and otherwise calls RetrieveSchema, which
 * checks again under the same lock before constructing, so concurrent first requests for one table
 * end up sharing one schema. Settings added after a table's schema exists do not change that
 * schema. Terminate disposes and drops the instance; the next access to Instance creates an empty
 * one with no schemas and no settings.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Data
{
	/// <summary>
	/// Keš za sken tabele.
	/// </summary>
	public sealed class k_SchemaCache : IDisposable
	{
		/// <see cref="Instance"/>
		private static k_SchemaCache mk_Instance;

		/// <summary>
		/// Instanca objekta.
		/// </summary>
		public static k_SchemaCache Instance
		{
			get
			{
				// This type-object lock is also taken by Terminate, so creating and dropping the
				// instance cannot interleave.
				lock (typeof(k_SchemaCache))
				{
					if (mk_Instance == null)
						mk_Instance = new k_SchemaCache();
	
					return mk_Instance;
				}
			}
		}

		/// <summary>
		/// Terminira keš i otpušta sve alocirane resurse.
		/// </summary>
		public static void Terminate()
		{
			lock (typeof(k_SchemaCache))
			{
				if (mk_Instance != null)
				{
					mk_Instance.Dispose(true);
					mk_Instance = null;
				}
			}
		}

		/// <summary>
		/// Dohvatiti tabelu skena za određenu tabelu. Ako tabela ne postoji u
		/// sken kesšu, vraća skenu iz SQL servera.
		/// </summary>
		/// <param name="as_Table">Tabela za koju se traži sken.</param>
		/// <param name="enumFieldType">Tip enumeratora za polja u tabeli</param>
		/// <returns>Sken tabele.</returns>
		public static k_TableSchema GetSchema(string as_Table, Type enumFieldType)
		{
			// The instance is read once, so a Terminate on another thread cannot null it below.
			k_SchemaCache lk_Instance = Instance;
			lock (lk_Instance.mk_Schemas)
			{
				k_TableSchema k_Schema;

				// Fast path: an already built schema is returned without entering RetrieveSchema.
				if (lk_Instance.mk_Schemas.TryGetValue(as_Table,
					out k_Schema))
					return k_Schema;
			}

			// The lock is released before this call, and RetrieveSchema checks again because
			// another thread may have built the schema in the meantime.
			return lk_Instance.RetrieveSchema(as_Table, enumFieldType);
		}

		/// <summary>
		/// Privatni konstruktor.
		/// </summary>
		private k_SchemaCache()
		{
			mk_Schemas = new Dictionary<string,k_TableSchema>();
			mk_CacheSettings = new Dictionary<string,k_CacheSettings>();
		}

		/// <summary>
		/// Override-ani destruktor da pozove Dispose().
		/// </summary>
		~k_SchemaCache()
		{
			Dispose(false);
		}

		/// <summary>
		/// Zatvaranje i destrukcija objekta.
		/// </summary>
		/// <param name="ab_Disposing">Dispose() je pozvan.</param>
		private void Dispose(bool ab_Disposing)
		{
			// Only the first call does any work; later calls and the finalizer return at once.
			if (mb_Disposed)
				return;
			mb_Disposed = true;

			// Only schemas are cleared; the settings dictionary is dropped together with the
			// instance by Terminate.
			lock (mk_Schemas)
			{		
				mk_Schemas.Clear();
			}
		}

		/// <summary>
		/// Oslobadja konekcije i druge po pozivu resurse.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Pribavi, ako je potrebno, sken od SQL servera.
		/// </summary>
		/// <param name="tableName">Tabela čiji skena treba da bude pribavljen.</param>
		/// <param name="enumFieldType">Tip enumeratora za polja u tabeli.</param>
		/// <returns>Sken tabele.</returns>
		private k_TableSchema RetrieveSchema(string tableName,
			Type enumFieldType)
		{
			// The lock is held while k_TableSchema queries the database, so first loads of
			// different tables run one after another.
			lock (mk_Schemas)
			{
				k_TableSchema k_Schema;

				if (!mk_Schemas.TryGetValue(tableName, out k_Schema))
				{
					k_CacheSettings k_Settings;

					// A table with settings gets their MaxRecordCount and Enabled. A table without
					// settings gets the two-argument constructor, whose cache size is 0, so its
					// records are not cached at all.
					if (mk_CacheSettings.TryGetValue(tableName,
						out k_Settings))
						k_Schema = new k_TableSchema (tableName, enumFieldType,
							k_Settings.MaxRecordCount, k_Settings.Enabled);
					else
						k_Schema = new k_TableSchema(tableName, enumFieldType);

					// The schema is stored before the lock is released, so later callers get this
					// same instance.
					mk_Schemas[tableName] = k_Schema;
				}

				return k_Schema;
			}
		}

		/// <summary>
		/// Adds settings for caching for a given table name.
		/// </summary>
		/// <param name="as_TableName">Name of the table.</param>
		/// <param name="ak_CacheSettings">Cache settings.</param>
		public void AddCacheSettings(string as_TableName,
			k_CacheSettings ak_CacheSettings)
		{
			// The settings dictionary is guarded by the mk_Schemas lock, the same one
			// RetrieveSchema holds while reading it.
			lock (mk_Schemas)
			{
				mk_CacheSettings[as_TableName] = ak_CacheSettings;
			}
		}

		/// <summary>
		/// Adds caching exemption for a given table.
		/// </summary>
		/// <param name="as_TableName">Name of table.</param>
		public void AddCacheExemption(string as_TableName)
		{
			// An exemption is a disabled setting with a count of 0, which RemoveCacheExemption
			// recognizes by its Enabled flag.
			AddCacheSettings(as_TableName, new k_CacheSettings(false));
		}

		/// <summary>
		/// Adds caching settings for new tables.
		/// </summary>
		/// <param name="as_TableName">Name of the table.</param>
		/// <param name="ar_MaxCacheAge">Maximal period of time during which a
		/// caching record can live without being queried before being dropped.
		/// Unused.</param>
		/// <param name="ai_MaxRecordCount">Maximal number of records to cache.</param>
		public void AddCacheSettings(string as_TableName,
			TimeSpan ar_MaxCacheAge, int ai_MaxRecordCount)
		{
			// ar_MaxCacheAge is not passed on; a negative ai_MaxRecordCount throws from the
			// k_CacheSettings constructor.
			AddCacheSettings(as_TableName,
				new k_CacheSettings(ai_MaxRecordCount));
		}

		/// <summary>
		/// Rekindles caching for a given table.
		/// </summary>
		/// <param name="as_TableName">Name of the table.</param>
		/// <remarks>
		/// This is a no-op method if the specified table has no caching
		/// exemption.
		/// </remarks>
		public void RemoveCacheExemption(string as_TableName)
		{
			lock (mk_Schemas)
			{
				k_CacheSettings k_Settings;
				// Only a disabled entry is removed, so enabled settings survive. The table then
				// falls back to having no entry, and a schema already built is not rebuilt.
				if (mk_CacheSettings.TryGetValue(as_TableName, out k_Settings) &&
					!k_Settings.Enabled)
					mk_CacheSettings.Remove(as_TableName);
			}
		}

		/// <summary>
		/// Indikacija dispose-ing objekta.
		/// </summary>
		private bool mb_Disposed;

		/// <summary>
		/// <see cref="k_TableSchema"/> zapisi za čuvanje skena za pojedine
		/// tabele.
		/// </summary>
		private readonly Dictionary<string,k_TableSchema> mk_Schemas;


		/// <summary>
		/// Dictionary with caching settings for tables. If for a table there is no
		/// entry in this, we are using default cache settings.
		/// </summary>
		private readonly IDictionary<string,k_CacheSettings> mk_CacheSettings;
	}
}
