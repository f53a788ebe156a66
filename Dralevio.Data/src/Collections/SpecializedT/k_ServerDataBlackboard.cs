using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Dralevio.Collections.SpecializedT;

namespace Dralevio.Data.Collections.SpecializedT
{
	using Common;
	using Common.Serialization;

	/// <summary>
	/// This class represent a key value storage backed by an SQL server database.
	/// Additionally it can handle the multi key index table.
	/// Many instances of this class can users the same multi key index table.
	/// </summary>
	public class k_ServerDataBlackboard
		: k_DataBlackboardBase
		, IMultiBlackboard
	{
		public const string DefaultTableName = "tblBlackboardValue";
		protected readonly k_ServerDataBlackboardKeys mk_KeyIndexTable;
		public readonly string TableName;
		private readonly int id;

		/// <summary>
		/// Initializes a new instance of the <see cref="k_ServerDataBlackboard"/> class.
		/// </summary>
		/// <param name="ak_KeyIndexTable">An instance of the key index table.</param>
		/// <param name="as_TableName">Name of the value table.</param>
		/// <param name="ai_Id">The ID.</param>
		/// <param name="as_KeyPrefix">The key prefix.</param>
		/// <param name="ak_SerializerFactory">The serializer-factory.</param>
		/// <param name="ak_CompressFunc">The compression func.</param>
		/// <param name="ak_DecompressFunc">The decompression func.</param>
		public k_ServerDataBlackboard(k_ServerDataBlackboardKeys ak_KeyIndexTable, string as_TableName,
			int ai_Id, string as_KeyPrefix,
			ISerializerFactory ak_SerializerFactory, Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc
			) : base(
				ak_KeyIndexTable.ProviderFactory, ak_KeyIndexTable.ConnectionString, as_KeyPrefix,
				ak_SerializerFactory, ak_CompressFunc, ak_DecompressFunc
				)
		{
			mk_KeyIndexTable = ak_KeyIndexTable;

			TableName = as_TableName;
			id = ai_Id;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="k_ServerDataBlackboard"/> class.
		/// </summary>
		/// <param name="ak_KeyIndexTable">An instance of the key index table.</param>
		/// <param name="as_TableName">Name of the value table.</param>
		/// <param name="ai_Id">The ID.</param>
		/// <param name="as_KeyPrefix">The key prefix.</param>
		/// <param name="ak_SerializerFactory">The serializer-factory.</param>
		public k_ServerDataBlackboard(k_ServerDataBlackboardKeys ak_KeyIndexTable, string as_TableName,
			int ai_Id, string as_KeyPrefix,
			ISerializerFactory ak_SerializerFactory
			) : this(ak_KeyIndexTable, as_TableName, ai_Id, as_KeyPrefix, ak_SerializerFactory, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="k_ServerDataBlackboard"/> class.
		/// </summary>
		/// <param name="ak_ProviderFactory">The provider-factory.</param>
		/// <param name="as_ConnectionString">The connection-string.</param>
		/// <param name="as_KeyTableName">Name of the key table.</param>
		/// <param name="as_TableName">Name of the value table.</param>
		/// <param name="ai_Id">The ID.</param>
		/// <param name="as_KeyPrefix">The key prefix.</param>
		/// <param name="ak_SerializerFactory">The serializer-factory.</param>
		/// <param name="ak_CompressFunc">The compression func.</param>
		/// <param name="ak_DecompressFunc">The decompression func.</param>
		/// <exception cref="ArgumentNullException">The value table name is null or empty.</exception>
		public k_ServerDataBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_KeyTableName, string as_TableName,
			int ai_Id, string as_KeyPrefix,
			ISerializerFactory ak_SerializerFactory, Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc
			) : base(
				ak_ProviderFactory, as_ConnectionString, as_KeyPrefix,
				ak_SerializerFactory, ak_CompressFunc, ak_DecompressFunc
				)
		{
			if (string.IsNullOrEmpty(as_TableName))
				throw new ArgumentNullException("as_TableName");

			mk_KeyIndexTable = new k_ServerDataBlackboardKeys(ak_ProviderFactory, as_ConnectionString, as_KeyTableName);

			TableName = as_TableName;
			id = ai_Id;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="k_ServerDataBlackboard"/> class.
		/// </summary>
		/// <param name="ak_ProviderFactory">The provider-factory.</param>
		/// <param name="as_ConnectionString">The connection-string.</param>
		/// <param name="as_KeyTableName">Name of the key table.</param>
		/// <param name="as_TableName">Name of the value table.</param>
		/// <param name="ai_Id">The ID.</param>
		/// <param name="as_KeyPrefix">The key prefix.</param>
		/// <param name="ak_SerializerFactory">The serializer-factory.</param>
		public k_ServerDataBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_KeyTableName, string as_TableName,
			int ai_Id, string as_KeyPrefix,
			ISerializerFactory ak_SerializerFactory
			) : this(ak_ProviderFactory, as_ConnectionString, as_KeyTableName, as_TableName, ai_Id, as_KeyPrefix, ak_SerializerFactory, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="k_ServerDataBlackboard"/> class.
		/// </summary>
		/// <param name="ak_ProviderFactory">The provider-factory.</param>
		/// <param name="as_ConnectionString">The connection-string.</param>
		/// <param name="ai_Id">The ID.</param>
		/// <param name="as_KeyPrefix">The key prefix.</param>
		public k_ServerDataBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
			int ai_Id, string as_KeyPrefix
			) : this(ak_ProviderFactory, as_ConnectionString, "tblBlackboardKey", DefaultTableName, ai_Id, as_KeyPrefix, k_SerializerFactory<k_FormatterBinarySerializer>.Instance) { }

		#region CUD
		#region Override for GetValue
		/// <summary>
		/// Creates the SELECT value command.
		/// </summary>
		/// <param name="as_Key">The key.</param>
		protected override DbCommand CreateSelectValueCommand(string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT TOP 1 Key_Idx, Value, ValueType, ExpirationDate"
				+ " FROM " + TableName
				+ " WHERE Key_Idx = @Key_Idx AND Id = @Id"
				+ " AND ValueType <> 255"
				+ " AND ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			return lk_Command;
		}

		/// <summary>
		/// Prepares the SELECT value command.
		/// </summary>
		/// <param name="ak_Command">The command.</param>
		/// <param name="as_Key">The key.</param>
		protected override bool PrepareSelectValueCommand(DbCommand ak_Command, string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return false;

			ak_Command.Parameters[0].Value = li_Idx;
			ak_Command.Parameters[2].Value = DateTime.UtcNow;
			return true;
		}
		#endregion
		#region Queries
		/// <summary>
		/// Creates the SELECT all columns command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		/// <param name="as_Columns">The columns.</param>
		protected DbCommand CreateSelectAllColumnsCommand(string as_KeySearchPattern, string as_Columns)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT " + as_Columns
				+ " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.Id = @Id AND v.ValueType <> 255 AND v.ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}

		/// <summary>
		/// Creates the SELECT keys command.
		/// </summary>
		protected override DbCommand CreateSelectKeysCommand()
		{
			return CreateSelectAllColumnsCommand(ms_KeyPrefix, "k.[Key]");
		}

		/// <summary>
		/// Creates the key contains key command.
		/// </summary>
		/// <param name="as_Key">The key.</param>
		protected override DbCommand CreateContainsKeyCommand(string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT COUNT(*) FROM " + TableName
				+ " WHERE Key_Idx = @Key_Idx AND Id = @Id"
				+ " AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			return lk_Command;
		}

		/// <summary>
		/// Creates the SELECT values command.
		/// </summary>
		protected override DbCommand CreateSelectValuesCommand()
		{
			return CreateSelectAllColumnsCommand(ms_KeyPrefix, "k.[Key], v.Value, v.ValueType, v.ExpirationDate");
		}

		/// <summary>
		/// Creates the SELECT count command.
		/// </summary>
		protected override DbCommand CreateSelectCountCommand()
		{
			return CreateSelectAllColumnsCommand(ms_KeyPrefix, "COUNT(*)");
		}

		/// <summary>
		/// Creates the SELECT all command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateSelectAllCommand(string as_KeySearchPattern)
		{
			return CreateSelectAllColumnsCommand(as_KeySearchPattern, "k.[Key], v.Value, v.ValueType, v.ExpirationDate");
		}
		#endregion
		#region Insert
		/// <summary>
		/// Creates the INSERT command.
		/// </summary>
		/// <param name="as_Key">The key.</param>
		/// <param name="ak_Value">The byte array.</param>
		/// <param name="ac_ValueType">Byte which describes the content of value.</param>
		/// <param name="ar_ExpirationDate">The expiration date.</param>
		protected override DbCommand CreateInsertCommand(string as_Key, byte[] ak_Value, byte ac_ValueType, DateTime ar_ExpirationDate)
		{
			var li_Idx = mk_KeyIndexTable.Ensure(as_Key);

			var lk_Command = ProviderFactory.CreateCommand(
				"INSERT INTO " + TableName + " (Key_Idx, Id, Value, ValueType, ExpirationDate)"
				+ " VALUES (@Key_Idx, @Id, @Value, @ValueType, @ExpirationDate)"
				);

			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@Value", ak_Value);
			lk_Command.AddParameter("@ValueType", ac_ValueType);
			lk_Command.AddParameter("@ExpirationDate", ar_ExpirationDate);

			return lk_Command;
		}

		/// <summary>
		/// Prepares the INSERT command.
		/// </summary>
		/// <param name="ak_Command">The INSERT / UPDATE command.</param>
		/// <param name="as_Key">The key.</param>
		/// <param name="ak_Value">The byte array.</param>
		/// <param name="ac_ValueType">Byte which describes the content of value.</param>
		/// <param name="ar_ExpirationDate">The expiration date.</param>
		protected override void PrepareInsertCommand(DbCommand ak_Command, string as_Key, byte[] ak_Value, byte ac_ValueType, DateTime ar_ExpirationDate)
		{
			var li_Idx = mk_KeyIndexTable.Ensure(as_Key);

			ak_Command.Parameters[0].Value = li_Idx;
			ak_Command.Parameters[2].Value = ak_Value;
			ak_Command.Parameters[3].Value = ac_ValueType;
			ak_Command.Parameters[4].Value = ar_ExpirationDate.CheckDateTime();
		}
		#endregion
		#region Update
		/// <summary>
		/// Creates the UPDATE command.
		/// </summary>
		/// <param name="as_Key">The key.</param>
		/// <param name="ak_Value">The byte array.</param>
		/// <param name="ac_ValueType">Byte which describes the content of value.</param>
		/// <param name="ar_ExpirationDate">The expiration date.</param>
		protected override DbCommand CreateUpdateCommand(string as_Key, byte[] ak_Value, byte ac_ValueType, DateTime ar_ExpirationDate)
		{
			var li_Idx = mk_KeyIndexTable.Ensure(as_Key);

			var lk_Command = ProviderFactory.CreateCommand(
				"UPDATE " + TableName
				+ " SET Value = @Value, ValueType = @ValueType, ExpirationDate = @ExpirationDate"
				+ " WHERE Key_Idx = @Key_Idx AND Id = @Id"
				);

			lk_Command.AddParameter("@Value", ak_Value);
			lk_Command.AddParameter("@ValueType", ac_ValueType);
			lk_Command.AddParameter("@ExpirationDate", ar_ExpirationDate);
			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@Id", Id);

			return lk_Command;
		}

		/// <summary>
		/// Prepares the UPDATE command.
		/// </summary>
		/// <param name="ak_Command">The INSERT / UPDATE command.</param>
		/// <param name="as_Key">The key.</param>
		/// <param name="ak_Value">The byte array.</param>
		/// <param name="ac_ValueType">Byte which describes the content of value.</param>
		/// <param name="ar_ExpirationDate">The expiration date.</param>
		protected override void PrepareUpdateCommand(DbCommand ak_Command, string as_Key, byte[] ak_Value, byte ac_ValueType, DateTime ar_ExpirationDate)
		{
			var li_Idx = mk_KeyIndexTable.Ensure(as_Key);

			ak_Command.Parameters[0].Value = ak_Value;
			ak_Command.Parameters[1].Value = ac_ValueType;
			ak_Command.Parameters[2].Value = ar_ExpirationDate.CheckDateTime();
			ak_Command.Parameters[3].Value = li_Idx;
		}
		#endregion
		#region Delete
		/// <summary>
		/// Creates the DELETE command.
		/// </summary>
		/// <param name="as_Key">The key.</param>
		protected override DbCommand CreateDeleteCommand(string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"DELETE FROM " + TableName + " WHERE Key_Idx = @Key_Idx AND Id = @Id"
				+ " AND ValueType <> 255 AND ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			return lk_Command;

		}

		/// <summary>
		/// Prepares the DELETE command.
		/// </summary>
		/// <param name="ak_Command">The DELETE command.</param>
		/// <param name="as_Key">The key.</param>
		protected override bool PrepareDeleteCommand(DbCommand ak_Command, string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return false;

			ak_Command.Parameters[0].Value = li_Idx;
			ak_Command.Parameters[2].Value = DateTime.UtcNow;
			return true;
		}

		/// <summary>
		/// Creates the DELETE-ALL command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateDeleteAllCommand(string as_KeySearchPattern)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var lk_Command = ProviderFactory.CreateCommand(
				"DELETE " + TableName + " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.Id = @Id AND v.ValueType <> 255 AND v.ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}
		#endregion
		#region Expiration
		/// <summary>
		/// Creates the SELECT expired-values command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateSelectExpiredCommand(string as_KeySearchPattern)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT k.[Key], v.Value, v.ValueType, v.ExpirationDate"
				+ " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.Id = @Id AND v.ValueType <> 255 AND v.ExpirationDate < @MaxExpirationDate"
				);

			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MaxExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}

		/// <summary>
		/// Creates the DELETE expired-values command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateDeleteExpiredCommand(string as_KeySearchPattern)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var lk_Command = ProviderFactory.CreateCommand(
				"DELETE " + TableName + " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.Id = @Id AND v.ValueType <> 255 AND v.ExpirationDate < @MaxExpirationDate"
				);

			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MaxExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}
		#endregion
		#region Versioning
		/// <summary>
		/// Creates the DELETE-NULL command.
		/// </summary>
		/// <param name="al_MaxVersion">The maximum version.
		/// Version and null-values which have equal or less versions are deleted if specified.
		/// </param>
		protected override DbCommand CreateDeleteNullsCommand(long? al_MaxVersion)
		{
			var lk_Command = ProviderFactory.CreateCommand(
				"DELETE FROM " + TableName + " WHERE Id = @Id AND ValueType = 255"
				);

			lk_Command.AddParameter("@Id", Id);

			if (al_MaxVersion.HasValue)
			{
				lk_Command.CommandText += " AND Version < @MaxVersion";
				lk_Command.AddParameter("@MaxVersion", al_MaxVersion.Value);
			}

			return lk_Command;
		}

		/// <summary>
		/// Creates the SELECT changed-values command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		/// <param name="al_MinVersion">The minimum version.
		/// Versions equal or higher will be selected.
		/// </param>
		protected override DbCommand CreateSelectChangesCommand(string as_KeySearchPattern, long? al_MinVersion)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT k.[Key], v.Value, v.ValueType, v.ExpirationDate, CAST(v.Version AS bigint) AS Version"
				+ " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.Id = @Id AND v.ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@Id", Id);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			if (al_MinVersion.HasValue)
			{
				lk_Command.CommandText += " AND Version >= @MinVersion";
				lk_Command.AddParameter("@MinVersion", al_MinVersion.Value);
			}

			return lk_Command;

		}

		/// <summary>
		/// Creates the SELECT maximum-version command.
		/// </summary>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateMaxVersionCommand(string as_KeySearchPattern)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT CAST(MAX(v.Version) AS bigint)"
				+ " FROM " + TableName + " v"
				+" INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.Id = @Id"
				+ " AND v.ExpirationDate >= @MinExpirationDate"
				);

			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			lk_Command.AddParameter("@Id", Id);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}
		#endregion
		#region Multi
		/// <summary>
		/// Creates the SELECT multi-values command.
		/// </summary>
		/// <param name="ak_Ids">The IDs.</param>
		/// <param name="as_Key">The key.</param>
		protected override DbCommand CreateSelectMultipleValuesCommand(IEnumerable<int> ak_Ids, string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return null;

			var la_IdStrings = ak_Ids.Select(ai_Id => ai_Id.ToString(NumberFormatInfo.InvariantInfo)).ToArray();

			if (la_IdStrings.Length == 0)
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT @Key, Value, ValueType, ExpirationDate, Id"
				+ " FROM " + TableName + " WHERE Key_Idx = @Key_Idx"
				+ " AND ValueType <> 255"
				+ " AND ExpirationDate >= @MinExpirationDate"
				+ " AND Id IN (" + string.Join(",", la_IdStrings) + ")"
				);

			lk_Command.AddParameter("@Key", as_Key);
			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			return lk_Command;
		}

		/// <summary>
		/// Creates the SELECT multi-all command.
		/// </summary>
		/// <param name="ak_Ids">The IDs.</param>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateSelectAllMultipleCommand(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var la_IdStrings = ak_Ids.Select(ai_Id => ai_Id.ToString(NumberFormatInfo.InvariantInfo)).ToArray();

			if (la_IdStrings.Length == 0)
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"SELECT k.[Key], v.Value, v.ValueType, v.ExpirationDate, v.Id"
				+ " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.ValueType <> 255"
				+ " AND v.ExpirationDate >= @MinExpirationDate"
				+ " AND v.Id IN (" + string.Join(",", la_IdStrings) + ")"
				);

			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}

		/// <summary>
		/// Creates the DELETE multi-command.
		/// </summary>
		/// <param name="ak_Ids">The IDs.</param>
		/// <param name="as_Key">The key.</param>
		protected override DbCommand CreateDeleteMultipleCommand(IEnumerable<int> ak_Ids, string as_Key)
		{
			int li_Idx;
			if (!mk_KeyIndexTable.TryGet(as_Key, out li_Idx))
				return null;

			var la_IdStrings = ak_Ids.Select(ai_Id => ai_Id.ToString(NumberFormatInfo.InvariantInfo)).ToArray();

			if (la_IdStrings.Length == 0)
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"DELETE " + TableName + " FROM " + TableName
				+ " WHERE Key_Idx = @Key_Idx"
				+ " AND ValueType <> 255"
				+ " AND ExpirationDate >= @MinExpirationDate"
				+ " AND Id IN (" + string.Join(",", la_IdStrings) + ")"
				);

			lk_Command.AddParameter("@Key_Idx", li_Idx);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			return lk_Command;
		}

		/// <summary>
		/// Creates the DELETE multi-all command.
		/// </summary>
		/// <param name="ak_Ids">The IDs.</param>
		/// <param name="as_KeySearchPattern">The key search pattern.</param>
		protected override DbCommand CreateDeleteAllMultipleCommand(IEnumerable<int> ak_Ids, string as_KeySearchPattern)
		{
			bool lb_UseLike, lb_NeedsMerging;
			as_KeySearchPattern = ConvertSearchPattern(as_KeySearchPattern, out lb_UseLike, out lb_NeedsMerging);

			var la_IdStrings = ak_Ids.Select(ai_Id => ai_Id.ToString(NumberFormatInfo.InvariantInfo)).ToArray();

			if (la_IdStrings.Length == 0)
				return null;

			var lk_Command = ProviderFactory.CreateCommand(
				"DELETE " + TableName + " FROM " + TableName + " v INNER JOIN " + mk_KeyIndexTable.TableName + " k ON v.Key_Idx = k.Idx"
				+ " WHERE v.ValueType <> 255"
				+ " AND v.ExpirationDate >= @MinExpirationDate"
				+ " AND v.Id IN (" + string.Join(",", la_IdStrings) + ")"
				);

			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);

			if (as_KeySearchPattern != null && !lb_NeedsMerging)
			{
				lk_Command.CommandText += lb_UseLike ? " AND k.[Key] LIKE @Key ESCAPE '/'" : " AND k.[Key] = @Key";
				lk_Command.AddParameter("@Key", as_KeySearchPattern);
			}

			return lk_Command;
		}
		#endregion

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="ak_Ids">The collection of IDs.</param>
		/// <param name="as_Key">The key.</param>
		/// <param name="ar_Item">The item.</param>
		public void SetMultiple(IEnumerable<int> ak_Ids, string as_Key, r_Expirable ar_Item)
		{
			try
			{
				base.SetMultiple(ak_Ids, as_Key, ar_Item);
			}
			catch // HACK: We assume that the network wasn't able to instruct us of a new key created by another ID.
				  // Note that this method throws when it tries to insert a key which was already inserted by another ID.
			{
				mk_KeyIndexTable.LoadAll();
				base.SetMultiple(ak_Ids, as_Key, ar_Item); // As second try we just throw, note that the NEW key table might contain the desired value.
			}
		}
		#endregion
		#region Implement IMultiBlackboard
		/// <summary>
		/// Gets the id of this instance.
		/// For <see cref="IMultiBlackboard"/> the id should be interpreted as default id to use if no explicit id is specified.
		/// In most cases you need no specific IDs, set it to zero and ignore this property.
		/// </summary>
		public override int Id { get { return id; } }

		/// <summary>
		/// Applies the changes.
		/// </summary>
		/// <param name="al_Version">The version.</param>
		/// <param name="ak_ChangedPairs">The changed pairs.</param>
		public void ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs)
		{
			try
			{
				base.ApplyChanges(al_Version, ak_ChangedPairs);
			}
			catch // HACK: We assume that the network wasn't able to instruct us of a new key created by another ID.
				  // Note that this method throws when it tries to insert a key which was already inserted by another ID.
			{
				mk_KeyIndexTable.LoadAll();
				base.ApplyChanges(al_Version, ak_ChangedPairs); // As second try we just throw, note that the NEW key table might contain the desired value.
			}
		}
		#endregion
	}
}
