/*
 * Caches the mapping between blackboard key strings and their integer Idx values in a key table,
 * reading and inserting rows through the given provider. Lookups check the in-memory dictionary
 * under a lock first. On a miss they fall back to parameterized queries and store any row found
 * back into the dictionary. LoadAll replaces the whole cache from the table and Clear empties it.
 * RemoveUnusedKeys deletes key rows that no value row references, then reloads or clears the
 * cache. The dictionary is the only shared state, and every access to it takes a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Dralevio.Data.Collections.SpecializedT
{
	public class k_ServerDataBlackboardKeys
	{
		public const string DefaultTableName = "tblBlackboardKey";

		public readonly DbProviderFactory ProviderFactory;
		public readonly string ConnectionString;
		public readonly string TableName;

		/// <summary>
		/// Maps each key string to its Idx; the dictionary instance itself is the lock object for
		/// every read and write of the cache.
		/// </summary>
		protected readonly Dictionary<string, int> mk_Keys;

		public k_ServerDataBlackboardKeys(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_TableName)
		{
			if (ak_ProviderFactory == null)
			{
				throw new ArgumentNullException("ak_ProviderFactory");
			}

			if (as_ConnectionString == null)
			{
				throw new ArgumentNullException("as_ConnectionString");
			}

			if (string.IsNullOrEmpty(as_TableName))
			{
				throw new ArgumentNullException("as_TableName");
			}

			ProviderFactory = ak_ProviderFactory;
			ConnectionString = as_ConnectionString;
			TableName = as_TableName;

			mk_Keys = new Dictionary<string, int>();
		}

		protected virtual DbCommand CreateSelectAllCommand()
		{
			return ProviderFactory.CreateCommand(
				string.Concat("SELECT Idx, [Key] FROM ", TableName));
		}

		protected virtual DbCommand CreateSelectIdxCommand(string as_Key)
		{
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("SELECT TOP 1 Idx FROM ", TableName, " WHERE [Key] = @Key"));

			lk_Command.AddParameter("@Key", as_Key);

			return lk_Command;
		}

		protected virtual DbCommand CreateSelectKeyCommand(int ai_KeyIdx)
		{
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("SELECT TOP 1 [Key] FROM ", TableName, " WHERE [Idx] = @Idx"));

			lk_Command.AddParameter("@Idx", ai_KeyIdx);

			return lk_Command;
		}

		protected virtual DbCommand CreateInsertKeyCommand(string as_Key)
		{
			// The batch returns the identity the insert generated as an int, which Ensure uses as
			// the new key's Idx.
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("INSERT INTO ", TableName, " ([Key]) Values(@Key); SELECT CAST(SCOPE_IDENTITY() AS int)"));

			lk_Command.AddParameter("@Key", as_Key);

			return lk_Command;
		}

		internal DbConnection OpenConnection()
		{
			return ProviderFactory.OpenConnection(ConnectionString);
		}

		/// <summary>
		/// Removes all unused keys, returns number of removed keys. <paramref name="as_ValueTableName"/> - table name of key <see cref="TableName"/> references,
		/// if <paramref name="ab_LoadAll"/> - <see cref="LoadAll"/> executed, otherwise cleared, only used when not zero.
		/// </summary>
		internal int RemoveUnusedKeys(string as_ValueTableName, bool ab_LoadAll)
		{
			using (var lk_Connection = OpenConnection())
			{
				int li_RemovedCount = 0;
				// A key row is deleted when no row in the value table has a Key_Idx equal to its
				// Idx.
				using (var lk_Command = lk_Connection.CreateCommand(
					"DELETE FROM " + TableName + " WHERE (SELECT COUNT(*) FROM " + as_ValueTableName + " WHERE Key_Idx = " + TableName + ".Idx) = 0"))
				{
					li_RemovedCount = lk_Command.ExecuteNonQuery();
				}

				// When nothing was deleted, every cached Idx still names an existing row, so the
				// cache is left as it is; otherwise cached entries may name deleted rows.
				if (li_RemovedCount > 0)
				{
					if (ab_LoadAll)
					{
						LoadAll();
					}
					else
					{
						Clear();
					}
				}

				return li_RemovedCount;
			}
		}

		/// <summary>
		/// Loads all keys to memory.
		/// </summary>
		public void LoadAll()
		{
			// Rows are gathered into a temporary list so the lock is held only while the cache is
			// refilled, not during the query. Capacity is the current cache size with a floor of
			// 64, e.g. 10 cached keys give 64 and 200 give 200.
			var lk_TemporaryList = new List<KeyValuePair<string, int>>(Math.Max(mk_Keys.Count, 64));
			using (var lk_Connection = OpenConnection())
			{
				using (var lk_Command = CreateSelectAllCommand())
				{
					lk_Command.Connection = lk_Connection;

					using (var lk_Reader = lk_Command.ExecuteReader())
					{
						while (lk_Reader.Read())
						{
							// Column 1 is the key and column 0 the Idx, matching the SELECT order;
							// a repeated key keeps the last row read.
							lk_TemporaryList.Add(
								new KeyValuePair<string, int>((string) lk_Reader.GetValue(1), (int) lk_Reader.GetValue(0)));
						}
					}
				}
			}

			lock (mk_Keys)
			{
				mk_Keys.Clear();
				foreach (var lk_Pair in lk_TemporaryList)
				{
					mk_Keys[lk_Pair.Key] = lk_Pair.Value;
				}
			}
		}

		/// <summary>
		/// Clears all records from memory.
		/// </summary>
		public void Clear()
		{
			lock (mk_Keys)
			{
				mk_Keys.Clear();
			}
		}

		/// <summary>
		/// Ensures target record exists and returns its id, will create if required.
		/// </summary>
		public int Ensure(string as_Key)
		{
			// Null or empty keys never reach the database and get -1.
			if (string.IsNullOrEmpty(as_Key))
			{
				return -1;
			}

			int li_Idx;
			lock (mk_Keys)
			{
				if (mk_Keys.TryGetValue(as_Key, out li_Idx))
				{
					return li_Idx;
				}
			}

			// The lock is released while the database is queried, so other cache users are not
			// blocked by the round trip.
			using (var lk_Connection = OpenConnection())
			{
				object lk_Value;
				using (var lk_Command = CreateSelectIdxCommand(as_Key))
				{
					lk_Command.Connection = lk_Connection;
					lk_Value = lk_Command.ExecuteScalar();
					// No matching row gives a null scalar, and the key is then inserted to obtain
					// its new Idx.
					if (lk_Value == null)
					{
						using (var lk_CreateCommand = CreateInsertKeyCommand(as_Key))
						{
							lk_CreateCommand.Connection = lk_Connection;
							lk_Value = lk_CreateCommand.ExecuteScalar();
						}
					}
				}

				li_Idx = (int) lk_Value;
			}

			lock (mk_Keys)
			{
				mk_Keys[as_Key] = li_Idx;
			}

			return li_Idx;
		}

		/// <summary>
		/// Tries to get index for key from memory active records, if failed tries to get from DB and then adds record to memory.
		/// </summary>
		public bool TryGet(string as_Key, out int ai_Idx)
		{
			// Unlike Ensure, null or empty keys report success with -1 rather than a failure.
			if (string.IsNullOrEmpty(as_Key))
			{
				ai_Idx = -1;
				return true;
			}

			lock (mk_Keys)
			{
				if (mk_Keys.TryGetValue(as_Key, out ai_Idx))
				{
					return true;
				}
			}

			using (var lk_Connection = OpenConnection())
			{
				object lk_Value;
				using (var lk_Command = CreateSelectIdxCommand(as_Key))
				{
					lk_Command.Connection = lk_Connection;
					lk_Value = lk_Command.ExecuteScalar();
					// An unknown key is not inserted, and nothing is cached for it.
					if (lk_Value == null)
					{
						return false;
					}

					ai_Idx = (int) lk_Value;
				}
			}

			lock (mk_Keys)
			{
				mk_Keys[as_Key] = ai_Idx;
			}

			return true;
		}

		public virtual bool TryGetKey(int ai_KeyIdx, out string as_Key)
		{
			lock (mk_Keys)
			{
				// The reverse lookup scans every cached pair; a miss yields the default pair,
				// whose Key is null.
				var lk_Pair = mk_Keys.FirstOrDefault(ar_Pair => ar_Pair.Value == ai_KeyIdx);
				if (lk_Pair.Key != null)
				{
					as_Key = lk_Pair.Key;
					return true;
				}

				// Here the database query runs while the lock is still held, so other cache users
				// wait for it.
				using (var lk_Connection = OpenConnection())
				{
					using (var lk_Command = CreateSelectKeyCommand(ai_KeyIdx))
					{
						lk_Command.Connection = lk_Connection;
						var lk_Value = lk_Command.ExecuteScalar();
						if (lk_Value == null)
						{
							as_Key = null;
							return false;
						}

						as_Key = (string) lk_Value;
					}
				}

				mk_Keys.Add(as_Key, ai_KeyIdx);
			}

			return true;
		}
	}
}
