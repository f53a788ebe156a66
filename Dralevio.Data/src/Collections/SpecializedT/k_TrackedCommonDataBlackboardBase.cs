/*
 * Replaces the base class's row deletion with tombstones. The delete commands clear Value, set
 * ValueType to 255, set ExpirationDate to r_Expirable.NeverExpiredTime and stamp a new Version.
 * Base reads skip ValueType 255 but the changes query does not, so a deleted key disappears from
 * lookups yet still reaches version-tracking readers. It stays there until the base null-purge
 * command removes it. Add is redeclared so that a key already present is refused.
 */
using System;
using System.Data.Common;

using Dralevio.Common;
using Dralevio.Common.Serialization;
using Dralevio.Common.Threading;

using Dralevio.Collections.SpecializedT;

namespace Dralevio.Data.Collections.SpecializedT
{
	public abstract class k_TrackedCommonDataBlackboardBase : k_CommonDataBlackboardBase, ITrackedBlackboard
	{
		public k_TrackedCommonDataBlackboardBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
			string as_TableName, string as_KeyPrefix, k_InterlockedLong al_MaxVersion, ISerializerFactory ak_SerializerFactory, 
			Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc)
			: base(ak_ProviderFactory, as_ConnectionString, as_TableName, as_KeyPrefix, al_MaxVersion, ak_SerializerFactory,
				ak_CompressFunc, ak_DecompressFunc)
		{
		}

		public k_TrackedCommonDataBlackboardBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
			string as_TableName, string as_KeyPrefix, k_InterlockedLong al_MaxVersion, ISerializerFactory ak_SerializerFactory)
			: base(ak_ProviderFactory, as_ConnectionString, as_TableName, as_KeyPrefix, al_MaxVersion, ak_SerializerFactory)
		{
		}

		/// <summary>
		/// Uses the default table name, a fresh counter owned by this instance alone, and the
		/// binary-formatter serializer factory.
		/// </summary>
		public k_TrackedCommonDataBlackboardBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_KeyPrefix)
			: this(ak_ProviderFactory, as_ConnectionString, DefaultTableName, as_KeyPrefix, new k_InterlockedLong(),
				k_SerializerFactory<k_FormatterBinarySerializer>.Instance)
		{
		}

		/// <summary>
		/// Hides the inherited Add. The ContainsKey and Set calls are two separate steps, and any
		/// key that ContainsKey reports present gets an ArgumentException.
		/// </summary>
		public new void Add(string as_Key, r_Expirable ar_Item)
		{
			if (ContainsKey(as_Key))
				throw new ArgumentException("Duplicate key");
			Set(as_Key, ar_Item);
		}

		/// <summary>
		/// The WHERE clause matches the base delete, so only a live, unmarked row becomes a
		/// tombstone.
		/// </summary>
		protected override DbCommand CreateDeleteCommand(string as_Key)
		{
			var ak_Command = ProviderFactory.CreateCommand("UPDATE " + TableName +
				" SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate, Version = @Version"
				+ " WHERE Key = @Key AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@Key", as_Key);
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			// If NeverExpiredTime lies ahead of now, the tombstone keeps passing the changes
			// query's ExpirationDate >= now filter.
			ak_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			ak_Command.AddParameter("@Version", IncrementMaxVersion());
			return ak_Command;
		}

		protected override DbCommand CreateDeleteAllCommand(string as_KeySearchPattern)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			// All rows marked by one call share a single Version, because IncrementMaxVersion runs
			// once per command.
			var ak_Command = ProviderFactory.CreateCommand("UPDATE " + TableName +
				" SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate, Version = @Version"
				+ " WHERE ValueType <> 255 AND ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			ak_Command.AddParameter("@Version", IncrementMaxVersion());
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}

		/// <summary>
		/// Expired rows are turned into tombstones rather than deleted. The new ExpirationDate
		/// takes them out of the &lt; cutoff set, and ValueType 255 keeps them out of the live
		/// reads.
		/// </summary>
		protected override DbCommand CreateDeleteExpiredCommand(string as_KeySearchPattern)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			var ak_Command = ProviderFactory.CreateCommand("UPDATE " + TableName +
				" SET Value = NULL, ValueType = 255, ExpirationDate = @ExpirationDate, Version = @Version" 
				+ " WHERE ValueType <> 255 AND ExpirationDate < @MaxExpirationDate");
			ak_Command.AddParameter("@ExpirationDate", r_Expirable.NeverExpiredTime);
			ak_Command.AddParameter("@MaxExpirationDate", DateTime.UtcNow);
			ak_Command.AddParameter("@Version", IncrementMaxVersion());
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}
	}
}
