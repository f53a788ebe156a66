/*
 * Provides a blackboard whose deletions keep the value row and overwrite it with a marker instead
 * of removing it. The marker sets Value to NULL, ValueType to 255 and ExpirationDate to
 * r_Expirable.NeverExpiredTime. Single keys resolve through the shared key cache; the key-based
 * and id-list builders return null when there is nothing to update. Every update skips rows
 * already marked with 255, so a row is marked only once. Add rejects any key that ContainsKey
 * reports and otherwise stores the item through Set.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Serialization;

namespace Dralevio.Data.Collections.SpecializedT
{
	public class k_TrackedServerDataBlackboard : k_ServerDataBlackboard, ITrackedBlackboard
	{
		/// <summary>
		/// Used by the manager, which passes its shared key cache so every board reuses the same
		/// key lookups.
		/// </summary>
		internal k_TrackedServerDataBlackboard(k_ServerDataBlackboardKeys ak_KeyIndexTable, string as_ValueTableName, int ai_Id, string as_KeyPrefix, ISerializerFactory ak_SerializerFactory, Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc)
			: base(ak_KeyIndexTable, as_ValueTableName, ai_Id, as_KeyPrefix, ak_SerializerFactory, ak_CompressFunc, ak_DecompressFunc)
		{
		}

		internal k_TrackedServerDataBlackboard(k_ServerDataBlackboardKeys ak_KeyIndexTable, string as_ValueTableName, int ai_Id, string as_KeyPrefix, ISerializerFactory ak_SerializerFactory)
			: this(ak_KeyIndexTable, as_ValueTableName, ai_Id, as_KeyPrefix, ak_SerializerFactory, null, null)
		{
		}

		public k_TrackedServerDataBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_KeyTableName, string as_ValueTableName, int ai_Id, string as_KeyPrefix, ISerializerFactory ak_SerializerFactory)
			: base(ak_ProviderFactory, as_ConnectionString, as_KeyTableName, as_ValueTableName, ai_Id, as_KeyPrefix, ak_SerializerFactory)
		{
		}

		public k_TrackedServerDataBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, int ai_Id, string as_KeyPrefix)
			: base(ak_ProviderFactory, as_ConnectionString, ai_Id, as_KeyPrefix)
		{
		}

		/// <summary>
		/// See <see cref="IDictionary{TKey,TValue}"/>.
		/// </summary>
		public void Add(string as_Key, r_Expirable ar_Item)
		{
			if (ContainsKey(as_Key))
			{
				throw new ArgumentException("Duplicate key");
			}

			Set(as_Key, ar_Item);
		}

		protected override DbCommand CreateDeleteCommand(string as_Key)
		{
			int li_Idx;
			// A key that is neither cached nor in the key table cannot be referenced by any value
			// row, so no command is built.
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
			{
				return null;
			}

			// Only this board's row is marked, and only while its expiration has not yet passed;
			// expired rows are left to the expired-row command.
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("UPDATE ", TableName, " SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate",
					" WHERE Key_Idx = @Key_Idx AND Id = @Id AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate"));

			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			lk_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);

			return lk_Command;
		}

		protected override DbCommand CreateDeleteAllCommand(string as_KeySearchPattern)
		{
			bool lb_Like, lb_IsStar;
			// ConvertSearchPattern returns the text to match and reports whether to use LIKE and
			// whether the pattern matches every key.
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_Like, out lb_IsStar);

			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("UPDATE ", TableName, " SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate FROM ",
					TableName, " v INNER JOIN ", mk_KeyIndexTable.TableName, " k ON v.Key_Idx = k.Idx",
					" WHERE v.Id = @Id AND v.ValueType <> 255 AND v.ExpirationDate >= @MinExpirationDate"));

			lk_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			// With a null or match-all pattern, no key filter is added and every live row of this
			// board is marked. Otherwise, LIKE uses '/' as its escape character, and a plain
			// pattern is compared for equality.
			if (as_KeySearchPattern != null && !lb_IsStar)
			{
				lk_Command.CommandText += lb_Like ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}

		protected override DbCommand CreateDeleteMultipleCommand(IEnumerable<int> ak_Ids, string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
			{
				return null;
			}

			// Ids are formatted with the invariant culture and written into the SQL, e.g. ids 3
			// and 17 give "Id IN (3,17)". An empty set returns null, since "IN ()" would not be
			// valid SQL.
			var lk_IdsArray = ak_Ids.Select(ai_Id => ai_Id.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)).ToArray();
			if (lk_IdsArray.Length == 0)
			{
				return null;
			}

			// There is no @Id parameter here: the id list selects rows across several boards at
			// once.
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("UPDATE ", TableName, " SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate",
					" WHERE Key_Idx = @Key_Idx AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate AND Id IN (", String.Join(",", lk_IdsArray), ")"));

			lk_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			return lk_Command;
		}

		protected override DbCommand CreateDeleteAllMultipleCommand(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
		{
			bool lb_Like, lb_IsStar;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_Like, out lb_IsStar);

			var lk_IdsArray = ak_Ids.Select(ai_Id => ai_Id.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)).ToArray();
			if (lk_IdsArray.Length == 0)
			{
				return null;
			}

			// As with the single-key variant, the id list replaces this board's own Id, so
			// matching rows of every listed board are marked.
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("UPDATE ", TableName, " SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate FROM ",
					TableName, " v INNER JOIN ", mk_KeyIndexTable.TableName, " k ON v.Key_Idx = k.Idx",
					" WHERE v.ValueType <> 255 AND v.ExpirationDate >= @MinExpirationDate AND v.Id IN (", String.Join(",", lk_IdsArray), ")"));

			lk_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_IsStar)
			{
				lk_Command.CommandText += lb_Like ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}

		protected override DbCommand CreateDeleteExpiredCommand(string as_KeySearchPattern)
		{
			bool lb_Like, lb_IsStar;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_Like, out lb_IsStar);

			// This is the reverse of the delete commands: only live rows whose expiration is
			// earlier than now are marked, using the same key filter rules.
			var lk_Command = ProviderFactory.CreateCommand(
				string.Concat("UPDATE ", TableName, " SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate FROM ",
					TableName, " v INNER JOIN ", mk_KeyIndexTable.TableName, " k ON v.Key_Idx = k.Idx",
					" WHERE v.Id = @Id AND v.ValueType <> 255 AND v.ExpirationDate < @MaxExpirationDate"));

			lk_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MaxExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_IsStar)
			{
				lk_Command.CommandText += lb_Like ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}
	}
}
