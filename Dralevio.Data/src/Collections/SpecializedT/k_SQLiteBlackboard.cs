using System;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Serialization;
using Dralevio.Common.Threading;

namespace Dralevio.Data.Collections.SpecializedT
{
	public class k_SQLiteBlackboard : k_CommonDataBlackboardBase, IDisposable
	{
		protected DbConnection mk_Connection;
		protected readonly bool mb_IsConnectionShared;

		/// <summary>
		///   Creates the table if it doesn't exist.
		/// </summary>
		/// <returns>
		///   Highest value of Version column in the table.
		/// </returns>
		/// <exception cref="Exception">
		///   Thrown when there is a problem with the underlying data layer.
		/// </exception>
		internal static long InitializeTable(DbConnection ak_Connection, string as_TableName,
				ISerializerFactory ak_SerializerFactory)
		{
			ak_Connection.ExecuteNonQuery(
					"PRAGMA auto_vacuum = 2;" +		//	FULL (1) or INCREMENTAL (2) auto-vacuum mode
					"PRAGMA synchronous = NORMAL;" +//	OFF, NORMAL, FULL
					"VACUUM"						//	rebuild database
				);

			using (DbTransaction lk_Transaction = ak_Connection.BeginTransaction())
			{
				try
				{
					//	'Key', 'Value', 'Version', and 'Type' are reserved keywords in Transact-SQL Parsing, so, wrap them in square brackets
					lk_Transaction.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + as_TableName + " (" +
							"[Key] [varchar(512)] PRIMARY KEY NOT NULL," +
							"[Value] [image] NULL," +
							"[ValueType] [tinyint] NOT NULL DEFAULT 13," +
							"[ExpirationDate] [datetime] NOT NULL," +
							"[Version] [bigint] NOT NULL)");

					//	fails when the table lacks the expected columns
					lk_Transaction.ExecuteScalar("SELECT ValueType FROM " + as_TableName + " LIMIT 1");

					lk_Transaction.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + as_TableName + "Version (" +
					                               "Version [bigint] NOT NULL)");

					object lk_Version = lk_Transaction.ExecuteScalar("SELECT Version FROM " + as_TableName + "Version LIMIT 1");
					object lk_MaxVersion = lk_Transaction.ExecuteScalar("SELECT MAX(Version) FROM " + as_TableName);

					if (lk_Version == null)
					{
						lk_Transaction.ExecuteNonQuery("INSERT INTO " + as_TableName + "Version VALUES(1)");
						lk_Version = 1L;
					}
					if (lk_MaxVersion is long && (long) lk_MaxVersion > (long) lk_Version)
					{
						//	fix possible update failure
						long ll_MaxVersion = (long) lk_MaxVersion;
						lk_Transaction.ExecuteNonQuery("UPDATE " + as_TableName + "Version SET Version = " +
						                               ll_MaxVersion.ToString(NumberFormatInfo.InvariantInfo));
						lk_Version = lk_MaxVersion;
					}

					lk_Transaction.Commit();

					return (long) lk_Version;
				}
				catch (Exception ex)
				{
					lk_Transaction.Rollback();
					Trace.TraceError("Exception initializing blackboard database: " + ex.Message, ex);
					throw ex;
				}
			}
		}

		/// <summary>
		///   Issues a SQL command that increments the value by one.
		/// </summary>
		/// <returns>
		///   An incremented value.
		/// </returns>
		/// <exception cref="Exception">
		///   Issued by the data layer when an error occurs communicating with the database.
		/// </exception>
		internal static long IncrementMaxVersion(DbConnection ak_Connection, string as_TableName)
		{
			return (long) ak_Connection.ExecuteScalar(
					"UPDATE " + as_TableName + "Version SET Version = Version + 1;" +
					"SELECT Version FROM " + as_TableName + "Version LIMIT 1"
			);
		}

		internal static bool SaveMaxVersion(DbConnection ak_Connection, string as_TableName, long al_MaxVersion)
		{
			return ak_Connection.ExecuteNonQuery("UPDATE " + as_TableName + "Version SET Version = " +
			                                     al_MaxVersion.ToString(NumberFormatInfo.InvariantInfo)) > 0;
		}

		/// <summary>
		///   Initializes a new instance of this class using the supplied DbProviderFactory.
		/// </summary>
		/// <param name = "ak_ProviderFactory">DbProvider to use when issuing database commands.</param>
		/// <param name = "as_ConnectionString">Connection string to use when connecting to the host.</param>
		/// <param name = "as_TableName">Name of the blackboard table in the database.</param>
		/// <param name = "as_KeyPrefix">Prefix to use when making keys for each row of the database.</param>
		/// <param name = "al_MaxVersion">Highest
		///   <see cref = "ILDCMBlackboard" /> version number in the database.</param>
		/// <param name = "ak_SerializerFactory">Factory method for creating serializers.</param>
		/// <param name = "ak_CompressFunc">Optional method called when compressing a value before saving.</param>
		/// <param name = "ak_DecompressFunc">Optional method called when decompressing a value after saving.</param>
		public k_SQLiteBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
				string as_TableName, string as_KeyPrefix,
				k_InterlockedLong al_MaxVersion,
				ISerializerFactory ak_SerializerFactory,
				Func<byte[], byte[]> ak_CompressFunc,
				Func<byte[], byte[]> ak_DecompressFunc)
				: base(ak_ProviderFactory, as_ConnectionString, as_TableName, as_KeyPrefix, al_MaxVersion,
						ak_SerializerFactory, ak_CompressFunc, ak_DecompressFunc)
		{
			mk_Connection = OpenConnection();
		}

		/// <summary>
		/// Initializes a new instance of this class using the supplied DbProviderFactory.
		/// </summary>
		/// <param name="ak_ProviderFactory">DbProvider to use when issuing database commands.</param>
		/// <param name="as_ConnectionString">Connection string to use when connecting to the host.</param>
		/// <param name="as_TableName">Name of the blackboard table in the database.</param>
		/// <param name="as_KeyPrefix">Prefix to use when making keys for each row of the database.</param>
		/// <param name="al_MaxVersion">Highest <see cref="ILDCMBlackboard"/> version number in the database.</param>
		/// <param name="ak_SerializerFactory">Factory method for creating serializers.</param>
		public k_SQLiteBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
				string as_TableName, string as_KeyPrefix,
				k_InterlockedLong al_MaxVersion,
				ISerializerFactory ak_SerializerFactory)
				: this(ak_ProviderFactory, as_ConnectionString, as_TableName, as_KeyPrefix, al_MaxVersion,
						ak_SerializerFactory, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of this class using the supplied DbProviderFactory and
		/// connection string, k_FormatterBinarySerializer, and a new version counter.
		/// </summary>
		/// <param name="ak_ProviderFactory">DbProvider to use when issuing database commands.</param>
		/// <param name="as_ConnectionString">Connection string to use when connecting to the host.</param>
		/// <param name="as_TableName">Name of the blackboard table in the database.</param>
		/// <param name="as_KeyPrefix">Prefix to use when making keys for each row of the database.</param>
		public k_SQLiteBlackboard(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
				string as_TableName, string as_KeyPrefix)
				: this(ak_ProviderFactory, as_ConnectionString, as_TableName, as_KeyPrefix, new k_InterlockedLong(),
						k_SerializerFactory<k_FormatterBinarySerializer>.Instance)
		{
		}

		internal k_SQLiteBlackboard(DbProviderFactory ak_ProviderFactory, DbConnection ak_Connection,
				string as_TableName, string as_KeyPrefix,
				k_InterlockedLong al_MaxVersion,
				ISerializerFactory ak_SerializerFactory,
				Func<byte[], byte[]> ak_CompressFunc,
				Func<byte[], byte[]> ak_DecompressFunc)
				: base(ak_ProviderFactory, ak_Connection.ConnectionString, as_TableName, as_KeyPrefix, al_MaxVersion,
						ak_SerializerFactory, ak_CompressFunc, ak_DecompressFunc)
		{
			mk_Connection = ak_Connection;
			mb_IsConnectionShared = true;
		}

		public override int Id
		{
			get { return 0; }
		}

		protected override k_ConnectionSession Connect()
		{
			return new k_ConnectionSession(mk_Connection);
		}

		protected override DbCommand CreateSelectValueCommand(String as_Key)
		{
			DbCommand lk_Command = ProviderFactory.CreateCommand(
					"SELECT [Key], [Value], ValueType, ExpirationDate " +
							"FROM " + TableName + " " +
							"WHERE [Key] = @Key AND ValueType <> 255 " +
							"AND ExpirationDate >= @MinExpirationDate " +
							"LIMIT 1");

			lk_Command.AddParameter("@Key", as_Key);
			lk_Command.AddParameter("@MinExpirationDate", DateTime.UtcNow);
			return lk_Command;
		}

		/// <summary>
		///   Creates a command used to query the maximum version number.
		/// </summary>
		/// <param name = "as_KeySearchPattern">Search pattern of keys that should be selected when calculating the max version number.</param>
		/// <returns>An unexecuted command for getting the highest blackboard version number from the database.</returns>
		protected override DbCommand CreateMaxVersionCommand(String as_KeySearchPattern)
		{
			try
			{
				SaveMaxVersion(mk_Connection, TableName, (long) ml_MaxVersion);
			}
			catch
			{
			}

			return base.CreateMaxVersionCommand(as_KeySearchPattern);
		}

		/// <summary>
		///   Issues a SQL UPDATE command that increments the Version column in the table by one.
		/// </summary>
		/// <returns>
		///   An incremented value.
		/// </returns>
		/// <exception cref="DbException">
		///   Issued by the data layer when an error occurs communicating with the database.
		/// </exception>
		protected override long IncrementMaxVersion()
		{
			long ll_MaxVersion = base.IncrementMaxVersion();

			if ((ll_MaxVersion & 3L) == 0)
				try
				{
					SaveMaxVersion(mk_Connection, TableName, (long) ml_MaxVersion);
				}
				catch
				{
				}

			return ll_MaxVersion;
		}

		protected override void OnInsertFailed(String key, Byte[] value, Byte valueType, DateTime expirationDate,
				Exception ex)
		{
			if (ex == null) throw new ArgumentNullException("ex");

			int li_Affected;
			try
			{
				using (k_ConnectionSession lk_Connection = Connect())
				{
					//	try updating first
					using (DbCommand lk_UpdateCommand = CreateUpdateCommand(key, value, valueType, expirationDate))
					{
						lk_UpdateCommand.Connection = (DbConnection) lk_Connection;
						li_Affected = lk_UpdateCommand.ExecuteNonQuery();
					}

					if (li_Affected <= 0)
					{
						using (DbCommand lk_InsertCommand = CreateInsertCommand(key, value, valueType, expirationDate))
						{
							lk_InsertCommand.Connection = (DbConnection) lk_Connection;
							li_Affected = lk_InsertCommand.ExecuteNonQuery();
						}
					}
				}
			}
			catch
			{
				li_Affected = 0;
			}

			if (li_Affected <= 0)
				throw ex;
		}

		#region Implementation of IDisposable

		public void Dispose()
		{
			if (mk_Connection == null)
				return;

			if (mk_Connection.State == System.Data.ConnectionState.Open)
				try
				{
					SaveMaxVersion(mk_Connection, TableName, (long) ml_MaxVersion);
				}
				catch
				{
				}

			if (!mb_IsConnectionShared)
				mk_Connection.Dispose();

			mk_Connection = null;
		}

		#endregion
	}
}
