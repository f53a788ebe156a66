/*
 * Builds the parameterized SQL that a database-backed blackboard runs against one table with Key,
 * Value, ValueType, ExpirationDate and Version columns. Each Create method builds a new command.
 * The matching Prepare method refills that same command's parameters by position so it can be
 * reused, which means the two must keep the same parameter order. Reads and deletes see only rows
 * whose ExpirationDate has not passed and whose ValueType is not 255. The expired-row commands
 * apply the opposite date test. Inserts and updates stamp each row with the next number from a
 * k_InterlockedLong counter, and the changes and max-version queries filter on that column.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using Dralevio.Common.Serialization;
using Dralevio.Common.Threading;

namespace Dralevio.Data.Collections.SpecializedT
{
	public abstract class k_CommonDataBlackboardBase : k_DataBlackboardBase
	{
		/// <summary>
		/// Used by the tracked subclass's shortest constructor when no table name is given.
		/// </summary>
		public const string DefaultTableName = "tblBlackboard";
		/// <summary>
		/// Concatenated straight into every SQL string rather than passed as a parameter.
		/// </summary>
		public readonly string TableName;

		/// <summary>
		/// Supplied by the caller, so every instance given the same object draws from one version
		/// sequence.
		/// </summary>
		protected readonly k_InterlockedLong ml_MaxVersion;

		public k_CommonDataBlackboardBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_TableName,
			string as_KeyPrefix, k_InterlockedLong al_MaxVersion, ISerializerFactory ak_SerializerFactory, 
			Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc)
			: base(ak_ProviderFactory, as_ConnectionString, as_KeyPrefix, ak_SerializerFactory, ak_CompressFunc, ak_DecompressFunc)
		{
			// An empty name is rejected too, with the same ArgumentNullException.
			if (string.IsNullOrEmpty(as_TableName))
				throw new ArgumentNullException("as_TableName");
			TableName = as_TableName;
			ml_MaxVersion = al_MaxVersion;
		}

		/// <summary>
		/// Passes null for both the compress and the decompress function.
		/// </summary>
		public k_CommonDataBlackboardBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
			string as_TableName, string as_KeyPrefix, k_InterlockedLong al_MaxVersion, ISerializerFactory ak_SerializerFactory)
			:this(ak_ProviderFactory, as_ConnectionString, as_TableName, as_KeyPrefix, al_MaxVersion, ak_SerializerFactory, null, null)
		{
		}

		/// <summary>
		/// Every insert and update, plus the tracked subclass's deletes, takes its Version from
		/// here. The counter moves on when a command is built or prepared, not when it runs.
		/// </summary>
		protected virtual long IncrementMaxVersion()
		{
			return ml_MaxVersion.Increment();
		}

		/// <summary>
		/// A row whose ExpirationDate equals the current time still counts as live, because the
		/// test is &gt;=.
		/// </summary>
		protected override DbCommand CreateSelectValueCommand(string as_Key)
		{
			var ak_Command = ProviderFactory.CreateCommand("SELECT Key, Value, ValueType, ExpirationDate FROM " + TableName
				+ " WHERE Key = @Key AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@Key", as_Key);
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			return ak_Command;
		}

		protected override bool PrepareSelectValueCommand(DbCommand ak_Command, string as_Key)
		{
			ak_Command.Parameters[0].Value = as_Key;
			ak_Command.Parameters[1].Value = DateTime.UtcNow;
			return true;
		}

		/// <summary>
		/// Shared by the key, count and value queries; as_Columns is pasted into the SELECT list as
		/// given. ConvertSearchPattern rewrites the pattern and reports through two flags whether
		/// to use LIKE or equality, or whether to drop the key filter.
		/// </summary>
		protected DbCommand CreateSelectAllColumnsCommand(string as_KeySearchPattern, string as_Columns)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			var ak_Command = ProviderFactory.CreateCommand("SELECT " + as_Columns + " FROM " + TableName
				+ " WHERE ValueType <> 255 AND ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			// A null pattern, or one flagged as get-all, leaves only the type and date filters, so
			// every live row matches.
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				// The ESCAPE '/' clause lets the converted pattern mark a literal wildcard
				// character with a slash.
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}

		protected override DbCommand CreateSelectKeysCommand()
		{
			// ms_KeyPrefix limits the listing to this blackboard's keys.
			return CreateSelectAllColumnsCommand(ms_KeyPrefix, "Key");
		}

		protected override DbCommand CreateContainsKeyCommand(string as_Key)
		{
			// Returns a single count, so the caller reads a scalar instead of rows.
			return CreateSelectAllColumnsCommand(as_Key, "COUNT(*)");
		}

		protected override DbCommand CreateSelectValuesCommand()
		{
			return CreateSelectAllColumnsCommand(ms_KeyPrefix, "Key, Value, ValueType, ExpirationDate");
		}

		protected override DbCommand CreateSelectCountCommand()
		{
			return CreateSelectAllColumnsCommand(ms_KeyPrefix, "COUNT(*)");
		}

		protected override DbCommand CreateSelectAllCommand(string as_KeySearchPattern)
		{
			return CreateSelectAllColumnsCommand(as_KeySearchPattern, "Key, Value, ValueType, ExpirationDate");
		}

		/// <summary>
		/// This table has no id column to target, so every id-based variant throws
		/// NotSupportedException.
		/// </summary>
		protected override DbCommand CreateSelectMultipleValuesCommand(IEnumerable<int> ak_Ids, string as_Key)
		{
			throw new NotSupportedException();
		}

		protected override DbCommand CreateSelectAllMultipleCommand(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unlike the other reads, this query has no ValueType filter, so rows marked 255 are
		/// returned along with their Version. A null al_MinVersion leaves the version filter out.
		/// </summary>
		protected override DbCommand CreateSelectChangesCommand(string as_KeySearchPattern, long? al_MinVersion)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			var ak_Command = ProviderFactory.CreateCommand("SELECT Key, Value, ValueType, ExpirationDate, " +
				"Version FROM " + TableName + " WHERE ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			if (al_MinVersion != null)
			{
				// The test is inclusive: with @MinVersion 50, a row stamped 50 is returned.
				ak_Command.CommandText += " AND Version >= @MinVersion";
				ak_Command.AddParameter("@MinVersion", al_MinVersion.Value);
			}
			return ak_Command;
		}

		protected override DbCommand CreateMaxVersionCommand(string as_KeySearchPattern)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			// The bigint cast gives the same numeric type across providers. MAX returns NULL when
			// no row matches.
			var ak_Command = ProviderFactory.CreateCommand("SELECT CAST(MAX(Version) AS bigint) FROM " + TableName 
				+ " WHERE ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}

		protected override DbCommand CreateInsertCommand(string as_Key, byte[] ak_Value, byte ac_ValueType,
			DateTime ar_ExpirationDate)
		{
			var ak_Command = ProviderFactory.CreateCommand("INSERT INTO " + TableName 
				+ " (Key, Value, ValueType, ExpirationDate, Version) "
				+ "VALUES (@Key, @Value, @ValueType, @ExpirationDate, @Version)");
			ak_Command.AddParameter("@Key", as_Key);
			ak_Command.AddParameter("@Value", ak_Value);
			ak_Command.AddParameter("@ValueType", ac_ValueType);
			ak_Command.AddParameter("@ExpirationDate", ar_ExpirationDate);
			// Each built insert consumes one new version number.
			ak_Command.AddParameter("@Version", IncrementMaxVersion());
			return ak_Command;
		}

		/// <summary>
		/// Positions 0 to 4 follow the AddParameter order in CreateInsertCommand: Key, Value,
		/// ValueType, ExpirationDate, Version.
		/// </summary>
		protected override void PrepareInsertCommand(DbCommand ak_Command, string as_Key, byte[] ak_Value, byte ac_ValueType, 
			DateTime ar_ExpirationDate)
		{
			ak_Command.Parameters[0].Value = as_Key;
			ak_Command.Parameters[1].Value = ak_Value;
			ak_Command.Parameters[2].Value = ac_ValueType;
			ak_Command.Parameters[3].Value = ar_ExpirationDate.CheckDateTime();
			ak_Command.Parameters[4].Value = IncrementMaxVersion();
		}

		/// <summary>
		/// Matches on Key alone, so it overwrites an expired or 255-marked row as well as a live
		/// one.
		/// </summary>
		protected override DbCommand CreateUpdateCommand(string as_Key, byte[] ak_Value, byte ac_ValueType, DateTime ar_ExpirationDate)
		{
			var ak_Command = ProviderFactory.CreateCommand("UPDATE " + TableName 
				+ " SET Value = @Value, ValueType = @ValueType, ExpirationDate = @ExpirationDate, Version = @Version" 
				+ " WHERE Key = @Key");
			ak_Command.AddParameter("@Value", ak_Value);
			ak_Command.AddParameter("@ValueType", ac_ValueType);
			ak_Command.AddParameter("@ExpirationDate", ar_ExpirationDate);
			ak_Command.AddParameter("@Version", IncrementMaxVersion());
			ak_Command.AddParameter("@Key", as_Key);
			return ak_Command;
		}

		protected override void PrepareUpdateCommand(DbCommand ak_Command, string as_Key, byte[] ak_Value, byte ac_ValueType, 
			DateTime ar_ExpirationDate)
		{
			// The order here is Value, ValueType, ExpirationDate, Version, Key, matching
			// CreateUpdateCommand rather than the insert order.
			ak_Command.Parameters[0].Value = ak_Value;
			ak_Command.Parameters[1].Value = ac_ValueType;
			ak_Command.Parameters[2].Value = ar_ExpirationDate.CheckDateTime();
			ak_Command.Parameters[3].Value = IncrementMaxVersion();
			ak_Command.Parameters[4].Value = as_Key;
		}

		protected override DbCommand CreateDeleteCommand(string as_Key)
		{
			// The expiry and type conditions mean an already-expired row is left for the
			// expired-row commands.
			var ak_Command = ProviderFactory.CreateCommand("DELETE FROM " + TableName 
				+ " WHERE Key = @Key AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@Key", as_Key);
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			return ak_Command;
		}

		protected override bool PrepareDeleteCommand(DbCommand ak_Command, string as_Key)
		{
			ak_Command.Parameters[0].Value = as_Key;
			ak_Command.Parameters[1].Value = DateTime.UtcNow;
			return true;
		}

		protected override DbCommand CreateDeleteMultipleCommand(IEnumerable<int> ak_Ids, string as_Key)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Removes every live row matching the pattern; with no pattern it removes all live rows in
		/// the table.
		/// </summary>
		protected override DbCommand CreateDeleteAllCommand(string as_KeySearchPattern)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			var ak_Command = ProviderFactory.CreateCommand("DELETE FROM " + TableName + " WHERE "
				+ "ValueType <> 255 AND ExpirationDate >= @MinExpirationDate");
			ak_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}

		protected override DbCommand CreateDeleteAllMultipleCommand(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The &lt; test is the complement of the live filter, so each non-255 row falls into
		/// exactly one of the two sets at a given cutoff.
		/// </summary>
		protected override DbCommand CreateSelectExpiredCommand(string as_KeySearchPattern)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			var ak_Command = ProviderFactory.CreateCommand("SELECT Key, Value, ValueType, ExpirationDate FROM " + TableName 
				+ " WHERE ValueType <> 255 AND ExpirationDate < @MaxExpirationDate");
			ak_Command.AddParameter("@MaxExpirationDate", DateTime.UtcNow);
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}

		protected override DbCommand CreateDeleteExpiredCommand(string as_KeySearchPattern)
		{
			bool lb_IsKeyEndWatcher;
			bool lb_IsGetAll;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_IsKeyEndWatcher, out lb_IsGetAll);

			var ak_Command = ProviderFactory.CreateCommand("DELETE FROM " + TableName + " WHERE ValueType <> 255 AND ExpirationDate < @MaxExpirationDate");
			ak_Command.AddParameter("@MaxExpirationDate", DateTime.UtcNow);
			if (as_KeySearchPattern != null && !lb_IsGetAll)
			{
				ak_Command.CommandText += lb_IsKeyEndWatcher ? " AND Key LIKE @Key ESCAPE '/'" : " AND Key = @Key";
				ak_Command.AddParameter("@Key", as_KeySearchPattern);
			}
			return ak_Command;
		}

		/// <summary>
		/// Physically removes rows marked with ValueType 255, whatever their expiry.
		/// </summary>
		protected override DbCommand CreateDeleteNullsCommand(long? al_MaxVersion)
		{
			var ak_Command = ProviderFactory.CreateCommand("DELETE FROM " + TableName +	" WHERE ValueType = 255");
			bool lb_IsKeyEndWatcher, lb_IsGetAll;
			string ls_KeyPattern = ConvertSearchPattern(ms_KeyPrefix, out lb_IsKeyEndWatcher, out lb_IsGetAll);
			// Uses LIKE whenever the converted prefix is non-null, whichever way
			// lb_IsKeyEndWatcher is set.
			if (ls_KeyPattern != null)
			{
				ak_Command.CommandText += " AND Key LIKE @Key ESCAPE '/'";
				ak_Command.AddParameter("@Key", ls_KeyPattern);
			}
			if (al_MaxVersion != null)
			{
				// The bound is exclusive: with @MaxVersion 100, marked rows stamped 1 to 99 are
				// removed and one stamped 100 stays.
				ak_Command.CommandText += " AND Version < @MaxVersion";
				ak_Command.AddParameter("@MaxVersion", al_MaxVersion.Value);
			}
			return ak_Command;
		}
	}
}
