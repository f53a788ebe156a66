/*
 * Creates database-backed blackboards that share one key-table cache and one value table, and
 * answers id queries against that value table. The main constructor validates its arguments,
 * builds the key cache and loads every key from the database, so construction already needs a
 * working connection. The shorter constructors chain down to it. Between them they fill in the
 * default table names, a binary serializer, no compression functions, no tracked-board prefix and
 * finally SqlClientFactory.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Serialization;

namespace Dralevio.Data.Collections.SpecializedT
{
    public class k_ServerMultiBlackboardManager : k_MultiBlackboardManagerBase
    {
        /// <summary>
        /// Passed to every blackboard this manager creates, so a key looked up by one board is
        /// cached for all of them.
        /// </summary>
        protected readonly k_ServerDataBlackboardKeys mk_Keys;
        protected readonly ISerializerFactory mk_SerializerFactory;
        /// <summary>
        /// May be null, as the shorter constructors pass it.
        /// </summary>
        protected readonly Func<byte[], byte[]> mk_CompressFunc;
        protected readonly Func<byte[], byte[]> mk_DecompressFunc;

        public readonly string ValueTableName;

        public k_ServerMultiBlackboardManager(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_KeyTableName, string as_ValueTableName,
	        ISerializerFactory ak_SerializerFactory, Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc, string as_TrackedBoardsPrefix)
			: base(as_TrackedBoardsPrefix)
        {
            if (string.IsNullOrEmpty(as_ValueTableName))
            {
                throw new ArgumentNullException("as_ValueTableName");
            }

	        if (ak_SerializerFactory == null)
	        {
		        throw new ArgumentNullException("ak_SerializerFactory");
	        }

            // The provider factory, connection string and key table name are validated by the key
            // cache constructor.
            mk_Keys = new k_ServerDataBlackboardKeys(ak_ProviderFactory, as_ConnectionString, as_KeyTableName);
			ValueTableName = as_ValueTableName;

	        mk_SerializerFactory = ak_SerializerFactory;
	        mk_CompressFunc = ak_CompressFunc;
	        mk_DecompressFunc = ak_DecompressFunc;

            mk_Keys.LoadAll();
        }

		public k_ServerMultiBlackboardManager(DbProviderFactory ak_ProviderFactory, string as_ConnectionString,
			string as_KeyTableName, string as_ValueTableName, ISerializerFactory ak_SerializerFactory)
			: this(ak_ProviderFactory, as_ConnectionString, as_KeyTableName, as_ValueTableName, 
			ak_SerializerFactory, null, null, null)
		{ }

		public k_ServerMultiBlackboardManager(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_TrackedBoardsPrefix)
			: this(ak_ProviderFactory, as_ConnectionString, "tblBlackboardKey", "tblBlackboardValue", k_SerializerFactory<k_FormatterBinarySerializer>.Instance, 
			null, null, as_TrackedBoardsPrefix)
		{ }

		public k_ServerMultiBlackboardManager(DbProviderFactory ak_ProviderFactory, string as_ConnectionString)
			: this(ak_ProviderFactory, as_ConnectionString, null)
		{ }

        public k_ServerMultiBlackboardManager(string as_ConnectionString)
	        : this(SqlClientFactory.Instance, as_ConnectionString)
        { }

	    public DbConnection OpenConnection()
	    {
		    return mk_Keys.OpenConnection();
	    }

	    protected override IBlackboard Create(int ai_Id, string as_KeyPrefix)
        {
            return new k_ServerDataBlackboard(mk_Keys, ValueTableName, ai_Id, as_KeyPrefix, mk_SerializerFactory, mk_CompressFunc, mk_DecompressFunc);
        }

        protected override ITrackedBlackboard CreateTracked(int ai_Id, string as_KeyPrefix)
        {
            // A tracked board needs a non-empty prefix, so the root board cannot be tracked.
            if (string.IsNullOrEmpty(as_KeyPrefix))
            {
                throw new ArgumentNullException("as_KeyPrefix", "Unable to track changes for root blackboard, specify non-trivial prefix");
            }

            return new k_TrackedServerDataBlackboard(mk_Keys, ValueTableName, ai_Id, as_KeyPrefix, mk_SerializerFactory, mk_CompressFunc, mk_DecompressFunc);
        }

        public override int GetId(IBlackboard ak_Blackboard)
        {
            // Works for tracked boards too, since that type derives from k_ServerDataBlackboard;
            // any other IBlackboard type fails the cast.
            return ((k_ServerDataBlackboard) ak_Blackboard).Id;
        }

        public override IEnumerable<int> GetUsedIds(int ai_MinId, int ai_MaxId)
        {
            var lk_UsedIds = new List<int>();
            using (var lk_Connection = OpenConnection())
            {
                // BETWEEN is inclusive at both ends, and DISTINCT returns each id once however
                // many rows it has, e.g. bounds 1 and 5 with rows for ids 2, 2 and 5 yield 2 and
                // 5.
                using (var lk_Command = lk_Connection.CreateCommand(
                    "SELECT DISTINCT Id FROM " + ValueTableName + " WHERE (Id BETWEEN @MinId AND @MaxId)"))
                {
                    lk_Command.AddParameter("@MinId", (long) ai_MinId);
                    lk_Command.AddParameter("@MaxId", (long)ai_MaxId);

                    using (var lk_Reader = lk_Command.ExecuteReader())
                    {
                        while (lk_Reader.Read())
                        {
                            // Convert.ToInt32 accepts whichever integer type the Id column comes
                            // back as.
                            lk_UsedIds.Add(Convert.ToInt32(lk_Reader.GetValue(0)));
                        }
                    }
                }
            }

            return lk_UsedIds;
        }

        public int RemoveUnusedKeys()
        {
            // Passing true reloads the key cache after any deletion instead of emptying it.
            return mk_Keys.RemoveUnusedKeys(ValueTableName, true);
        }
    }
}
