using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Serialization;
using Dralevio.Common.Threading;
using Dralevio.Data;

namespace Dralevio.Data.Collections.SpecializedT
{
	public class k_SQLiteBlackboardManager : k_BlackboardManagerBase, IDisposable
	{
		protected k_InterlockedLong ml_MaxVersion;
		protected DbConnection mk_Connection;

		#region Utility methods
		public static DbConnectionStringBuilder BuildConnectionString(DbProviderFactory ak_ProviderFactory, String as_DatabasePath)
		{
			DbConnectionStringBuilder lk_ConnectionString = ak_ProviderFactory.CreateConnectionStringBuilder();
			lk_ConnectionString.Add("Data source", as_DatabasePath);
			lk_ConnectionString.Add("Version", "3");
			lk_ConnectionString.Add("Cache Size", "50");
			lk_ConnectionString.Add("DateTimeKind", "Utc");

			return lk_ConnectionString;
		}

		public static k_SQLiteBlackboardManager CreateForPath(DbProviderFactory ak_ProviderFactory, String as_DatabaseFilePath,
				String as_TableName, ISerializerFactory ak_SerializerFactory, String as_TrackedBoardsPrefix)
		{
			return
					new k_SQLiteBlackboardManager(
							ak_ProviderFactory,
						BuildConnectionString(
								ak_ProviderFactory,
								as_DatabaseFilePath
						).ConnectionString,
							as_TableName, ak_SerializerFactory, as_TrackedBoardsPrefix
					);
		}

		public static k_SQLiteBlackboardManager CreateForPath(
				DbProviderFactory ak_ProviderFactory,
				String as_DatabasePath,
				String as_TrackedBoardsPrefix)
		{
			return
					new k_SQLiteBlackboardManager(
							ak_ProviderFactory,
						BuildConnectionString(
								ak_ProviderFactory,
								as_DatabasePath
						).ConnectionString,
							as_TrackedBoardsPrefix
					);
		}
		#endregion

		/// <summary>
		/// Instantiates a new blackboard manager implementation.
		/// </summary>
		/// <param name="ak_ProviderFactory">DbProvider to use when issuing database commands.</param>
		/// <param name="as_ConnectionString">Connection string to use when connecting to the host.</param>
		/// <param name="as_TableName">Name of the blackboard table in the database.</param>
		/// <param name="ak_SerializerFactory">Factory method for making serializers.</param>
		/// <param name="as_TrackedBoardsPrefix">Prefix to use when making tracked boards.</param>
		/// <exception cref="Exception">
		///  Thrown by the data layer if an error occurs issuing a command to the database.
		/// </exception>
		public k_SQLiteBlackboardManager(
				DbProviderFactory ak_ProviderFactory,
				String as_ConnectionString,
				String as_TableName,
				ISerializerFactory ak_SerializerFactory,
				String as_TrackedBoardsPrefix
		)
				:
						base(ak_ProviderFactory, as_ConnectionString, as_TableName, ak_SerializerFactory, as_TrackedBoardsPrefix)
		{
			String ls_DatabasePath = null;
			int i = as_ConnectionString.IndexOf("data source=", StringComparison.OrdinalIgnoreCase);
			if (i != -1)
			{
				i += 12;
				int j = as_ConnectionString.IndexOf(';', i);
				ls_DatabasePath = j != -1 ? as_ConnectionString.Substring(i, j - i) : as_ConnectionString.Substring(i);
				ls_DatabasePath = ls_DatabasePath.Trim('"');
			}

			try
			{
				mk_Connection = mk_ProviderFactory.OpenConnection(as_ConnectionString);
				ml_MaxVersion = (k_InterlockedLong) k_SQLiteBlackboard.InitializeTable(mk_Connection, TableName, mk_SerializerFactory);
			}
			catch (Exception ex)
			{
				if (ls_DatabasePath == null) throw ex;

				if (mk_Connection != null)
				{
					try
					{
						mk_Connection.Dispose();
					}
					catch
					{
					}

					mk_Connection = null;
				}

				File.Move(ls_DatabasePath, ls_DatabasePath + ".bak-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

				mk_Connection = mk_ProviderFactory.OpenConnection(as_ConnectionString);
				ml_MaxVersion = (k_InterlockedLong) k_SQLiteBlackboard.InitializeTable(mk_Connection, TableName, mk_SerializerFactory);

				Trace.TraceWarning("Backed up the database file and created a new one ({0}) because of an exception: {1}", ls_DatabasePath, ex.Message);
			}
		}

		/// <summary>
		/// Instantiates a new blackboard manager implementation.
		/// </summary>
		/// <param name="ak_ProviderFactory">DbProvider to use when issuing database commands.</param>
		/// <param name="as_ConnectionString">Connection string to use when connecting to the host.</param>
		/// <param name="as_TrackedBoardsPrefix">Prefix to use when instantiating tracked boards.</param>
		/// <exception cref="Exception">
		///  Thrown by the data layer if an error occurs issuing a command to the database.
		/// </exception>
		public k_SQLiteBlackboardManager(DbProviderFactory ak_ProviderFactory, String as_ConnectionString,
				String as_TrackedBoardsPrefix)
				: this(ak_ProviderFactory, as_ConnectionString, "tblBlackboard", k_SerializerFactory<k_FormatterBinarySerializer>.Instance, as_TrackedBoardsPrefix)
		{
		}

		/// <summary>
		/// Instantiates new blackboard objects.
		/// </summary>
		/// <param name="as_KeyPrefix">Prefix to use when making keys for each row of the database.</param>
		/// <returns>A blackboard key prefixed with the supplied value.</returns>
		protected override IBlackboard Create(String as_KeyPrefix)
		{
			return new k_SQLiteBlackboard(mk_ProviderFactory, mk_Connection, TableName, as_KeyPrefix, ml_MaxVersion,
					mk_SerializerFactory, null, null);
		}

		protected override ITrackedBlackboard CreateTracked(String as_KeyPrefix)
		{
			if (String.IsNullOrEmpty(as_KeyPrefix))
			{
				throw new ArgumentNullException("as_KeyPrefix",
						"Unable to track changes for root blackboard, specify non-trivial prefix");
			}

			return new k_TrackedSQLiteBlackboard(mk_ProviderFactory, mk_Connection, TableName, as_KeyPrefix, ml_MaxVersion,
					mk_SerializerFactory, null, null);
		}

		#region Implementation of IDisposable
		public void Dispose()
		{
			if (mk_Connection != null)
			{
				if (mk_Connection.State == System.Data.ConnectionState.Open)
					try
					{
						k_SQLiteBlackboard.SaveMaxVersion(mk_Connection, TableName, (long) ml_MaxVersion);
					}
					catch
					{
					}

				mk_Connection.Dispose();
				mk_Connection = null;
			}
		}
		#endregion
	}
}
