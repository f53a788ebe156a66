/*
 * Keeps an expiring key/value dictionary in a relational database through ADO.NET. Subclasses
 * supply every database command through the abstract Create and Prepare methods, while this base
 * class handles key prefixing, value encoding and transactions. Each operation opens a session
 * through Connect, builds one or more commands, binds them to the session (and to a transaction
 * for writes), and turns rows into items with GetPairFromReader and GetItemFromReader. Values
 * become bytes plus a one-byte type code in SerializeValue and are decoded from that code in
 * DeserializeValue. The sync methods read rows changed since a version, apply incoming changes in
 * one transaction, and record the applied version under a key in SystemPath.
 */
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Linq;
using Dralevio.Common.Serialization;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.IO;

namespace Dralevio.Data.Collections.SpecializedT
{
	public abstract class k_DataBlackboardBase : IBlackboard, IDictionary<String, r_Expirable>, IDisposable, IMultiBlackboard
	{
		/// <summary>
		/// Keys under this path hold bookkeeping rows. The sync methods read and write them without
		/// the instance prefix, so they sit outside the prefixed key space.
		/// </summary>
		public const string SystemPath = "__internal.";
		/// <summary>
		/// The full version key is this base plus ms_KeyPrefix; for example, a prefix "app." gives
		/// "__internal.SyncVersion.app.", so each prefix tracks its own applied version.
		/// </summary>
		public const string SyncVersionKeyBase = SystemPath + "SyncVersion.";
		/// <summary>
		/// Index 0 ('*', any run of characters) and index 1 ('?', one character) are read by
		/// position in IsStar and ConvertSearchPattern, so their order matters.
		/// </summary>
		public static readonly char[] WildcardChars = new[] {'*','?',};
		/// <summary>
		/// Marks a general object whose serialized bytes were deflated. Table slot 30 is null, so
		/// MapTypeToCode never returns this code and only SerializeValue sets it.
		/// </summary>
		protected const byte mc_CompressedObjectType = 30;
		/// <summary>
		/// Code for any value whose exact type is not in mk_TypeTable. Slot 13 is null, so
		/// DeserializeValue falls back to the untyped Deserialize for it.
		/// </summary>
		protected const byte mc_ObjectType = 13;
		/// <summary>
		/// Stored for a null value. No bytes are written, and GetItemFromReader returns a null
		/// value without calling the serializer.
		/// </summary>
		protected const byte mc_NullObjectType = 255;
		/// <summary>
		/// A type's index in this table is the code stored with its value, so reordering entries
		/// would change the meaning of codes already in the database. Matching is by exact runtime
		/// type, so subclasses of listed types map to mc_ObjectType. For example, long sits at 12,
		/// the code ApplyChanges writes for the sync version.
		/// </summary>
		protected static readonly Type[] mk_TypeTable = new Type[0x20]{
			typeof(string[]),
			typeof(byte[]),
			typeof(byte),
			typeof(bool),
			null,
			null,
			typeof(DateTime),
			typeof(decimal),
			typeof(double),
			typeof(Guid),
			typeof(short),
			typeof(int),
			typeof(long),
			null,
			typeof(sbyte),
			typeof(float),
			typeof(string),
			typeof(TimeSpan),
			typeof(ushort),
			typeof(uint),
			typeof(ulong),
			typeof(bool[]),
			typeof(short[]),
			typeof(int[]),
			typeof(long[]),
			typeof(float[]),
			typeof(double[]),
			typeof(ushort[]),
			typeof(uint[]),
			typeof(ulong[]),
			null, // 30 is mc_CompressedObjectType: DateTime[] is stored as an object
			typeof(TimeSpan[]),
		};
		/// <summary>
		/// Used by OpenConnection to create a new connection for each non-shared session.
		/// </summary>
		public readonly DbProviderFactory ProviderFactory;
		public readonly string ConnectionString;
		/// <summary>
		/// Create is called once per operation, and that single serializer is used for every row
		/// the operation reads or writes.
		/// </summary>
		protected readonly ISerializerFactory mk_SerializerFactory;
		/// <summary>
		/// Either null or non-empty; the constructor turns an empty string into null, so the rest
		/// of the code only tests for null.
		/// </summary>
		protected readonly string ms_KeyPrefix;
		/// <summary>
		/// Defaults to CompressData and DecompressData when the caller passes null. The two must be
		/// inverse, because stored compressed values are read back only through mk_DecompressFunc.
		/// </summary>
		protected readonly Func<byte[], byte[]> mk_CompressFunc;
		protected readonly Func<byte[], byte[]> mk_DecompressFunc;

		/// <summary>
		/// True only for the one-character pattern "*". Patterns such as "**" or "a*" return false
		/// and go through full wildcard conversion.
		/// </summary>
		protected static Boolean IsStar(String as_KeySearchPattern)
		{
			return (as_KeySearchPattern.Length == 1) && (as_KeySearchPattern[0] == WildcardChars[0]);
		}

		/// <summary>
		/// Does a linear search of mk_TypeTable by exact type. For example, an int maps to 11, a
		/// List&lt;int&gt; to 13 (mc_ObjectType), and null to 255.
		/// </summary>
		protected static Byte MapTypeToCode(Object ak_Value)
		{
			if (ak_Value == null)
			{
				return mc_NullObjectType;
			}
			else
			{
				Type lk_Type = ak_Value.GetType();
				Int32 li_Index = Array.FindIndex(mk_TypeTable, (ak_Type) => ak_Type == lk_Type);
				return li_Index == -1 ? mc_ObjectType : (Byte)li_Index;
			}
		}

		/// <summary>
		/// The result is read only after the inner using block ends, because DeflateStream writes
		/// its final block when it is disposed. Reading earlier would give truncated output.
		/// </summary>
		public static Byte[] CompressData(Byte[] ak_Data)
		{
			using (var lk_OutputStream = new MemoryStream())
			{
				using (var lk_Stream = new System.IO.Compression.DeflateStream(lk_OutputStream, System.IO.Compression.CompressionMode.Compress))
				{
					lk_Stream.Write(ak_Data, 0, ak_Data.Length);
				}
				return lk_OutputStream.ToArray();
			}
		}

		/// <summary>
		/// Inflates into one MemoryStream buffer, growing it in 16384-byte steps, and returns a
		/// copy trimmed to the bytes actually produced.
		/// </summary>
		public static Byte[] DecompressData(Byte[] ak_Data)
		{
			using (var lk_InputStream = new System.IO.MemoryStream(ak_Data))
			{
				using (var lk_Stream = new System.IO.Compression.DeflateStream(lk_InputStream, System.IO.Compression.CompressionMode.Decompress))
				{
					// The starting capacity is at least 16384, or the compressed size if that is
					// larger, since the output is usually at least as large as the input.
					using (var lk_OutputStream = new MemoryStream(Math.Max(ak_Data.Length, 16384)))
					{
						var li_ReadSize = 16384;
						// Setting Length to Capacity exposes the whole buffer, so Read can write
						// straight into GetBuffer() between Position and Length.
						lk_OutputStream.SetLength(lk_OutputStream.Capacity);
						while (true)
						{
							int li_ReadCount = lk_Stream.Read(lk_OutputStream.GetBuffer(), (int)lk_OutputStream.Position, (int)(lk_OutputStream.Length - lk_OutputStream.Position));
							// A read count of zero means the deflate stream is exhausted.
							if (0 >= li_ReadCount)
								break;
							lk_OutputStream.Position += li_ReadCount;
							// Once the buffer is full, Length grows by 16384 so the next Read has
							// room. SetLength reallocates the buffer when needed.
							if (lk_OutputStream.Position == lk_OutputStream.Length)
								lk_OutputStream.SetLength(lk_OutputStream.Length + li_ReadSize);
						}
						// Cuts off the unused tail before ToArray copies the data out.
						lk_OutputStream.SetLength(lk_OutputStream.Position);
						return lk_OutputStream.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Throws on a null provider factory or serializer factory. A null connection string is
		/// stored as given.
		/// </summary>
		public k_DataBlackboardBase(DbProviderFactory ak_ProviderFactory, String as_ConnectionString, String as_KeyPrefix, ISerializerFactory ak_SerializerFactory, Func<byte[], byte[]> ak_CompressFunc, Func<byte[], byte[]> ak_DecompressFunc)
		{
			if (ak_ProviderFactory == null)
				throw new ArgumentNullException("ak_ProviderFactory");
			if (ak_SerializerFactory == null)
				throw new ArgumentNullException("ak_SerializerFactory");
			if (ak_CompressFunc == null) ak_CompressFunc = CompressData;
			if (ak_DecompressFunc == null) ak_DecompressFunc = DecompressData;
			ProviderFactory = ak_ProviderFactory;
			ConnectionString = as_ConnectionString;
			mk_SerializerFactory = ak_SerializerFactory;
			mk_CompressFunc = ak_CompressFunc;
			mk_DecompressFunc = ak_DecompressFunc;
			// An empty prefix is treated as no prefix at all.
			ms_KeyPrefix = String.IsNullOrEmpty(as_KeyPrefix) ? null : as_KeyPrefix;
		}

		public k_DataBlackboardBase(DbProviderFactory ak_ProviderFactory, String as_ConnectionString, String as_KeyPrefix, ISerializerFactory ak_SerializerFactory)
			: this(ak_ProviderFactory, as_ConnectionString, as_KeyPrefix, ak_SerializerFactory, CompressData, DecompressData)
		{
		}

		/// <summary>
		/// Uses the shared k_SerializerFactory&lt;k_FormatterBinarySerializer&gt; instance together
		/// with the default compression functions.
		/// </summary>
		public k_DataBlackboardBase(DbProviderFactory ak_ProviderFactory, String as_ConnectionString, String as_KeyPrefix)
			: this(ak_ProviderFactory, as_ConnectionString, as_KeyPrefix, k_SerializerFactory<k_FormatterBinarySerializer>.Instance)
		{

		}

		/// <summary>
		/// Turns a '*'/'?' key pattern into LIKE syntax with '/' as the escape character. The out
		/// flags report whether wildcards remain and whether the pattern is the bare "*".
		/// </summary>
		protected String ConvertSearchPattern(String as_Pattern, out Boolean ab_HasWildcards, out Boolean ab_IsStar)
		{
			// A reference comparison, so only the prefix instance itself gets this path. That
			// instance becomes "prefix%", and when both are null the result is null with no
			// wildcards.
			if (Object.ReferenceEquals(ms_KeyPrefix, as_Pattern))
			{
				ab_IsStar = false;
				ab_HasWildcards = false;
				if (ms_KeyPrefix == null)
					return null;
				ab_HasWildcards = true;
				return ms_KeyPrefix + "%";
			}
			ab_IsStar = false;
			// A null pattern or one without '*' or '?' is returned unchanged and used as an exact
			// key.
			if ((as_Pattern == null) || (as_Pattern.IndexOfAny(WildcardChars) == -1))
			{
				ab_HasWildcards = false;
				return as_Pattern;
			}
			// This is an assignment, not a comparison: the bare "*" sets ab_IsStar and is returned
			// unescaped.
			if (ab_IsStar = IsStar(as_Pattern))
			{
				ab_HasWildcards = true;
				return as_Pattern;
			}
			ab_HasWildcards = true;
			// '/' is doubled first so that escapes added afterwards are not escaped again. For
			// example, "a_b*" becomes "a/_b*" here and "a/_b%" on the next line.
			as_Pattern = as_Pattern.Replace("/", "//").Replace("%", "/%").Replace("_", "/_").Replace("[", "/[");
			as_Pattern = as_Pattern.Replace(WildcardChars[0], '%').Replace(WildcardChars[1], '_');
			return as_Pattern;
		}

		/// <summary>
		/// Virtual so that a subclass can return a session over an existing connection, which
		/// Dispose then leaves open.
		/// </summary>
		protected virtual k_ConnectionSession Connect()
		{
			return new k_ConnectionSession(this);
		}

		protected DbConnection OpenConnection()
		{
			return this.ProviderFactory.OpenConnection(this.ConnectionString);
		}

		public Boolean Remove(String as_Key, Boolean ab_ExpandKey)
		{
			// With a prefix set, a null key becomes the prefix itself, so the null check below
			// throws only when no prefix is configured.
			if (ab_ExpandKey) as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			using(k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateDeleteCommand(as_Key))
			{
				// A subclass can return null to signal that nothing can match. The result is then
				// false, with no database round trip.
				if (lk_Command == null)
					return false;
				lk_Command.Connection = lk_Session;
				return lk_Command.ExecuteNonQuery() > 0;
			}
		}
		internal String ToAbsoluteKey(String as_Key)
		{
			if (ms_KeyPrefix == null)
				return as_Key;
			return ms_KeyPrefix + as_Key;
		}
		/// <summary>
		/// Cuts off as many characters as the prefix has, without checking that the key starts with
		/// it. Keys read back are expected to lie inside the prefix.
		/// </summary>
		internal String ToRelativeKey(String as_Key)
		{
			if (ms_KeyPrefix == null)
				return as_Key;
			return as_Key.Substring(ms_KeyPrefix.Length);
		}
		/// <summary>
		/// Any exception, including connection failures or a value that cannot be deserialized, is
		/// caught and reported as a missing key (false with a default item).
		/// </summary>
		private Boolean TryGetValue(String as_Key, Boolean ab_ExpandKey, out r_Expirable ar_Item)
		{
			if (ab_ExpandKey) as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");

			IBinarySerializer lk_Serializer = mk_SerializerFactory.Create();
			try
			{
				using (k_ConnectionSession lk_Session = Connect())
				using (DbCommand lk_Command = CreateSelectValueCommand(as_Key))
				{
					if (lk_Command == null)
					{
						ar_Item = default(r_Expirable);
						return false;
					}
					lk_Command.Connection = lk_Session;
					using (var lk_Reader = lk_Command.ExecuteReader(System.Data.CommandBehavior.SingleRow))
					{
						if (!lk_Reader.Read())
						{
							ar_Item = default(r_Expirable);
							return false;
						}
						ar_Item = this.GetItemFromReader(lk_Reader, lk_Serializer);
						return true;
					}
				}
			}
			catch
			{
				ar_Item = default(r_Expirable);
				return false;
			}
		}

		/// <summary>
		/// Null yields no bytes; table types are serialized with their exact type. Other objects of
		/// 512 bytes or more are compressed, and the compressed form is kept only when 7 ×
		/// compressed &lt; 6 × original. For 1000 bytes, a result of 850 passes (5950 &lt; 6000)
		/// while 860 does not (6020), which leaves ac_ValueType at mc_ObjectType.
		/// </summary>
		protected Byte[] SerializeValue(out Byte ac_ValueType, Object ak_Value, IBinarySerializer ak_Serializer)
		{
			ac_ValueType = MapTypeToCode(ak_Value);
			if (ac_ValueType == mc_NullObjectType)
			{
				return null;
			}
			else if (ac_ValueType != mc_ObjectType)
			{
				return ak_Serializer.Serialize(ak_Value.GetType(), ak_Value);
			}
			else
			{
				var lk_ValueBytes = ak_Serializer.Serialize(ak_Value);
				if (lk_ValueBytes.Length < 512)
				{
					return lk_ValueBytes;
				}
				var lk_CompressedValueBytes = this.mk_CompressFunc.Invoke(lk_ValueBytes);
				// A compress function that returns its own input array signals that no compression
				// was done.
				if (lk_CompressedValueBytes == lk_ValueBytes || (7 * lk_CompressedValueBytes.Length) >= (6 * lk_ValueBytes.Length))
					return lk_ValueBytes;
				ac_ValueType = mc_CompressedObjectType;
				return lk_CompressedValueBytes;
			}
		}

		/// <summary>
		/// Reverses SerializeValue. Compressed data is inflated and treated as mc_ObjectType; a
		/// null table slot then means an untyped Deserialize.
		/// </summary>
		protected Object DeserializeValue(Byte ac_ValueType, Byte[] ak_Data, IBinarySerializer ak_Serializer)
		{
			if (ac_ValueType == mc_CompressedObjectType)
			{
				ak_Data = this.mk_DecompressFunc.Invoke(ak_Data);
				ac_ValueType = mc_ObjectType;
			}
			if (ac_ValueType > mk_TypeTable.Length)
				ac_ValueType = mc_ObjectType;
			Type lk_Type = mk_TypeTable[ac_ValueType];
			if (lk_Type != null)
				return ak_Serializer.Deserialize(lk_Type, ak_Data);
			else
				return ak_Serializer.Deserialize(ak_Data);
		}

		/// <summary>
		/// Of the callers in this class, only Remove, TryGetValue, GetMultiple, FindAllMultiple,
		/// RemoveMultiple, RemoveAllMultiple and ContainsKey accept a null command as "nothing to
		/// do". The Prepare methods re-target an existing command to another key, which lets
		/// ApplyChanges reuse one command per kind.
		/// </summary>
		protected abstract DbCommand CreateSelectValueCommand(String as_Key);
		protected abstract Boolean PrepareSelectValueCommand(DbCommand ak_Command, String as_Key);
		protected abstract DbCommand CreateSelectKeysCommand();
		protected abstract DbCommand CreateContainsKeyCommand(String as_Key);
		protected abstract DbCommand CreateSelectValuesCommand();
		protected abstract DbCommand CreateSelectCountCommand();
		protected abstract DbCommand CreateSelectAllCommand(String as_KeySearchPattern);
		protected abstract DbCommand CreateSelectMultipleValuesCommand(IEnumerable<Int32> ak_Ids, String as_Key);
		protected abstract DbCommand CreateSelectAllMultipleCommand(IEnumerable<Int32> ak_Ids, String as_KeySearchPattern);
		protected abstract DbCommand CreateSelectChangesCommand(String as_KeySearchPattern, Int64? al_MinVersion);
		protected abstract DbCommand CreateMaxVersionCommand(String as_KeySearchPattern);
		protected abstract DbCommand CreateInsertCommand(String as_Key, Byte[] ak_Value, Byte ac_ValueType, DateTime ar_ExpirationDate);
		protected abstract void PrepareInsertCommand(DbCommand ak_Command, String as_Key, Byte[] ak_Value, Byte ac_ValueType, DateTime ar_ExpirationDate);
		protected abstract DbCommand CreateUpdateCommand(String as_Key, Byte[] ak_Value, Byte ac_ValueType, DateTime ar_ExpirationDate);
		protected abstract void PrepareUpdateCommand(DbCommand ak_Command, String as_Key, Byte[] ak_Value, Byte ac_ValueType, DateTime ar_ExpirationDate);
		protected abstract DbCommand CreateDeleteCommand(String as_Key);
		protected abstract Boolean PrepareDeleteCommand(DbCommand ak_Command, String as_Key);
		protected abstract DbCommand CreateDeleteMultipleCommand(IEnumerable<Int32> ak_Ids, String as_Key);
		protected abstract DbCommand CreateDeleteAllCommand(String as_KeySearchPattern);
		protected abstract DbCommand CreateDeleteAllMultipleCommand(IEnumerable<Int32> ak_Ids, String as_KeySearchPattern);
		protected abstract DbCommand CreateSelectExpiredCommand(String as_KeySearchPattern);
		protected abstract DbCommand CreateDeleteExpiredCommand(String as_KeySearchPattern);
		protected abstract DbCommand CreateDeleteNullsCommand(Int64? al_MaxVersion);
		public abstract Int32 Id
		{
			get;
		}

		/// <summary>
		/// Column 0 holds the absolute key, which is returned relative to the prefix.
		/// </summary>
		protected virtual String GetKeyFromReader(DbDataReader ak_Reader)
		{
			return ToRelativeKey((String)ak_Reader.GetValue(0));
		}
		/// <summary>
		/// Expects the value bytes in column 1, the type code byte in column 2 and the expiration
		/// in column 3.
		/// </summary>
		protected virtual r_Expirable GetItemFromReader(DbDataReader reader, IBinarySerializer serializer)
		{
			var lk_ValueTypeCode = (Byte)reader.GetValue(2);
			var lk_ExpirationTime = reader.GetDateTime(3);
			// SpecifyKind only relabels the value without shifting it, so stored expirations are
			// taken to already be in UTC.
			if (lk_ExpirationTime.Kind != DateTimeKind.Utc)
				lk_ExpirationTime = DateTime.SpecifyKind(lk_ExpirationTime, DateTimeKind.Utc);
			if (lk_ValueTypeCode == mc_NullObjectType)
				return new r_Expirable(null, lk_ExpirationTime);
			else
				return new r_Expirable(this.DeserializeValue(lk_ValueTypeCode, (Byte[])reader.GetValue(1), serializer), lk_ExpirationTime);
		}
		protected virtual KeyValuePair<String, r_Expirable> GetPairFromReader(DbDataReader ak_Reader, IBinarySerializer ak_Serializer)
		{
			return new KeyValuePair<String, r_Expirable>(
				this.GetKeyFromReader(ak_Reader),
				this.GetItemFromReader(ak_Reader, ak_Serializer)
			);
		}

		/// <summary>
		/// By default the exception built in Set is thrown; an override can handle the failure
		/// instead, in which case Set returns normally.
		/// </summary>
		protected virtual void OnInsertFailed(String key, Byte[] value, Byte valueType, DateTime expirationDate, Exception ex)
		{
			throw ex;
		}

		public String GetPrefix()
		{
			return ms_KeyPrefix;
		}

		public bool TryGetAppliedVersion(out long al_Version)
		{
			r_Expirable lk_Item;
			// Read with ab_ExpandKey false so the key stays under SystemPath rather than the
			// instance prefix.
			String ls_VersionKey = SyncVersionKeyBase + ms_KeyPrefix;
			if (!this.TryGetValue(ls_VersionKey, false, out lk_Item))
			{
				al_Version = -1;
				return false;
			}
			// The value is cast to Int64, which matches what ApplyChanges stores with code 12.
			al_Version = (Int64)lk_Item.Value;
			return true;
		}

		public bool RemoveAppliedVersion()
		{
			String ls_VersionKey = SyncVersionKeyBase + ms_KeyPrefix;
			return Remove(ls_VersionKey, false);
		}

		/// <summary>
		/// Gathers all rows under the prefix with a version above al_MinVersion, and reports the
		/// highest version seen in column 4. If no rows come back, it asks for the current maximum
		/// version instead. al_Version stays -1 when neither query yields one, and the result is
		/// true only when changes were found.
		/// </summary>
		public Boolean TryGetChanges(Int64? al_MinVersion, out Int64 al_Version, out IEnumerable<KeyValuePair<String, r_Expirable>> ak_ChangedPairs)
		{
			al_Version = -1;
			var lk_Serializer = mk_SerializerFactory.Create();
			var lk_List = new List<KeyValuePair<String, r_Expirable>>();
			using (k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateSelectChangesCommand(ms_KeyPrefix, al_MinVersion))
			{
				lk_Command.Connection = lk_Session;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
				{
					while (lk_Reader.Read())
					{
						lk_List.Add(this.GetPairFromReader(lk_Reader, lk_Serializer));
						var ll_NewVersion = (Int64)lk_Reader.GetValue(4);
						if (ll_NewVersion > al_Version)
							al_Version = ll_NewVersion;
					}
				}
				if (0 == lk_List.Count)
				{
					using (DbCommand lk_VersionCommand = CreateMaxVersionCommand(ms_KeyPrefix))
					{
						lk_VersionCommand.Connection = lk_Session;
						var lo_Version = lk_VersionCommand.ExecuteScalar();
						// A scalar that is DBNull or not an Int64 leaves al_Version at -1.
						if (lo_Version is Int64)
							al_Version = (Int64)lo_Version;
					}
				}
			}
			ak_ChangedPairs = lk_List;
			return 0 < lk_List.Count;
		}

		/// <summary>
		/// Applies incoming pairs and the new version in one transaction, so either all of them
		/// land or the rollback leaves the table untouched.
		/// </summary>
		public void ApplyChanges(Int64 al_Version, IEnumerable<KeyValuePair<String, r_Expirable>> ak_ChangedPairs)
		{
			var lk_Serializer = mk_SerializerFactory.Create();
			using (k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_UpdateCommand = CreateUpdateCommand(null, null, 0, DateTime.MinValue))
			using (DbCommand lk_InsertCommand = CreateInsertCommand(null, null, 0, DateTime.MinValue))
			using (DbCommand lk_DeleteCommand = CreateDeleteCommand(null))
			using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
			{
				try
				{
					lk_UpdateCommand.Connection = lk_Session;
					lk_UpdateCommand.Transaction = lk_Transaction;
					lk_InsertCommand.Connection = lk_Session;
					lk_InsertCommand.Transaction = lk_Transaction;
					lk_DeleteCommand.Connection = lk_Session;
					lk_DeleteCommand.Transaction = lk_Transaction;
					foreach (var lk_Pair in ak_ChangedPairs)
					{
						var ls_Key = ToAbsoluteKey(lk_Pair.Key);
						var lk_Item = lk_Pair.Value;
						// A null value marks a deletion from the source. A key that is not present
						// simply deletes nothing.
						if (null == lk_Item.Value)
						{
							if (this.PrepareDeleteCommand(lk_DeleteCommand, ls_Key))
								lk_DeleteCommand.ExecuteNonQuery();
						}
						else
						{
							Byte lc_ValueType;
							Byte[] lk_ValueBytes = this.SerializeValue(out lc_ValueType, lk_Item.Value, lk_Serializer);

							this.PrepareUpdateCommand(lk_UpdateCommand, ls_Key, lk_ValueBytes, lc_ValueType, lk_Item.ExpirationTime);
							// Update first and insert only when no row was affected. An insert
							// that also affects no rows aborts the whole batch.
							if (lk_UpdateCommand.ExecuteNonQuery() <= 0)
							{
								this.PrepareInsertCommand(lk_InsertCommand, ls_Key, lk_ValueBytes, lc_ValueType, lk_Item.ExpirationTime);
								if (lk_InsertCommand.ExecuteNonQuery() <= 0)
									throw new System.Data.DataException("Could not insert key " + ls_Key + " into blackboard");
							}
						}
					}
					var lk_VersionBytes = lk_Serializer.Serialize(typeof(Int64), al_Version);
					var ls_LocalVersionKey = SyncVersionKeyBase + ms_KeyPrefix;
					// 12 is the index of long in mk_TypeTable, so the version reads back as Int64;
					// it is stored with r_Expirable.NeverExpiredTime.
					this.PrepareUpdateCommand(lk_UpdateCommand, ls_LocalVersionKey, lk_VersionBytes, 12, r_Expirable.NeverExpiredTime);
					if (lk_UpdateCommand.ExecuteNonQuery() <= 0)
					{
						this.PrepareInsertCommand(lk_InsertCommand, ls_LocalVersionKey, lk_VersionBytes, 12, r_Expirable.NeverExpiredTime);
						if (lk_InsertCommand.ExecuteNonQuery() <= 0)
							throw new System.Data.DataException("Could not insert key " + ls_LocalVersionKey + " into blackboard");
					}
					lk_Transaction.Commit();
				}
				catch
				{
					lk_Transaction.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the number of rows deleted by the subclass's delete-nulls command for versions
		/// up to al_MaxVersion, or for all versions when it is null.
		/// </summary>
		public int RemoveDeletionChanges(Int64? al_MaxVersion)
		{
			using (k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateDeleteNullsCommand(al_MaxVersion))
			using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
			{
				try
				{
					lk_Command.Connection = lk_Session;
					lk_Command.Transaction = lk_Transaction;
					var li_Count = lk_Command.ExecuteNonQuery();
					lk_Transaction.Commit();
					return li_Count;
				}
				catch
				{
					lk_Transaction.Rollback();
					throw;
				}
			}
		}


		/// <summary>
		/// Reads one key for several ids. Column 4 of each row carries the Int32 id that the pair
		/// belongs to.
		/// </summary>
		public IEnumerable<KeyValuePair<Int32, KeyValuePair<String, r_Expirable>>> GetMultiple(IEnumerable<Int32> ak_Ids, String as_Key)
		{
			as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			var lk_Serializer = mk_SerializerFactory.Create();
			var lk_List = new List<KeyValuePair<Int32, KeyValuePair<String, r_Expirable>>>();
			using(k_ConnectionSession lk_Session = Connect())
			using(DbCommand lk_Command = CreateSelectMultipleValuesCommand(ak_Ids, as_Key))
			{
				if (lk_Command == null)
					return lk_List;
				lk_Command.Connection = lk_Session;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
				{
					while (lk_Reader.Read())
					{
						lk_List.Add(new KeyValuePair<Int32, KeyValuePair<String, r_Expirable>>(
							(Int32)lk_Reader.GetValue(4),
							GetPairFromReader(lk_Reader, lk_Serializer)
						));
					}
				}
			}
			return lk_List;
		}

		public IEnumerable<KeyValuePair<Int32, KeyValuePair<String, r_Expirable>>> FindAllMultiple(IEnumerable<Int32> ak_Ids, String as_KeySearchPattern)
		{
			as_KeySearchPattern = ToAbsoluteKey(as_KeySearchPattern);
			if (as_KeySearchPattern == null)
				throw new ArgumentNullException("as_KeySearchPattern");
			var lk_Serializer = mk_SerializerFactory.Create();
			var lk_List = new List<KeyValuePair<Int32, KeyValuePair<String, r_Expirable>>>();
			using(k_ConnectionSession lk_Session = Connect())
			using(DbCommand lk_Command = CreateSelectAllMultipleCommand(ak_Ids, as_KeySearchPattern))
			{
				if (lk_Command == null)
					return lk_List;
				lk_Command.Connection = lk_Session;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
				{
					while (lk_Reader.Read())
					{
						lk_List.Add(new KeyValuePair<Int32, KeyValuePair<String, r_Expirable>>(
							(Int32)lk_Reader.GetValue(4),
							GetPairFromReader(lk_Reader, lk_Serializer)
						));
					}
				}
			}
			return lk_List;
		}

		/// <summary>
		/// Serializes the value once. All ids are updated first and the misses collected, then each
		/// miss is inserted, all inside a single transaction.
		/// </summary>
		public void SetMultiple(IEnumerable<Int32> ak_Ids, String as_Key, r_Expirable ar_Item)
		{
			as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			var lk_Serializer = mk_SerializerFactory.Create();
			Byte lc_ValueType;
			Byte[] lk_ValueBytes = this.SerializeValue(out lc_ValueType, ar_Item.Value, lk_Serializer);
			var lk_Missing = new List<Int32>();
			using(k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_UpdateCommand = CreateUpdateCommand(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime))
			using (DbCommand lk_InsertCommand = CreateInsertCommand(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime))
			using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
			{
				try
				{
					lk_UpdateCommand.Connection = lk_Session;
					lk_UpdateCommand.Transaction = lk_Transaction;
					lk_InsertCommand.Connection = lk_Session;
					lk_InsertCommand.Transaction = lk_Transaction;
					foreach (Int32 li_Id in ak_Ids)
					{
						// The id is assumed to be parameter 4 of the update command and parameter
						// 1 of the insert command, so subclasses must build their parameters in
						// that order.
						lk_UpdateCommand.Parameters[4].Value = li_Id;
						if(lk_UpdateCommand.ExecuteNonQuery() <= 0)
							lk_Missing.Add(li_Id);
					}
					foreach (Int32 li_Id in lk_Missing)
					{
						lk_InsertCommand.Parameters[1].Value = li_Id;
						if (lk_InsertCommand.ExecuteNonQuery() <= 0)
							throw new System.Data.DataException("Could not insert key " + as_Key + " into blackboard");
					}
					lk_Transaction.Commit();
				}
				catch
				{
					lk_Transaction.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// A null command returns 0 before any transaction is opened.
		/// </summary>
		public Int32 RemoveMultiple(IEnumerable<Int32> ak_Ids, String as_Key)
		{
			as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			using(k_ConnectionSession lk_Session = Connect())
			using(DbCommand lk_Command = CreateDeleteMultipleCommand(ak_Ids, as_Key))
			{
				if (lk_Command == null)
					return 0;
				using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
				{
					try
					{
						lk_Command.Connection = lk_Session;
						lk_Command.Transaction = lk_Transaction;
						var li_Count = lk_Command.ExecuteNonQuery();
						lk_Transaction.Commit();
						return li_Count;
					}
					catch
					{
						lk_Transaction.Rollback();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Sends the ids in batches of 500, one command per batch, in one shared transaction. For
		/// example, 1200 ids run as batches of 500, 500 and 200, and the row counts are summed.
		/// </summary>
		public Int32 RemoveAllMultiple(IEnumerable<Int32> ak_Ids, String as_KeySearchPattern)
		{
			as_KeySearchPattern = ToAbsoluteKey(as_KeySearchPattern);
			if (as_KeySearchPattern == null)
				throw new ArgumentNullException("as_KeySearchPattern");
			using (k_ConnectionSession lk_Session = Connect())
			using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
			{
				try
				{
					var li_BatchSize = 500;
					var li_Count = 0;
					foreach (var lk_IdsBatch in ak_Ids.Batch(li_BatchSize))
						using (DbCommand lk_Command = CreateDeleteAllMultipleCommand(lk_IdsBatch, as_KeySearchPattern))
						{
							// A null command ends the call with 0 before Commit is reached.
							if (lk_Command == null)
								return 0;
							lk_Command.Connection = lk_Session;
							lk_Command.Transaction = lk_Transaction;
							li_Count += lk_Command.ExecuteNonQuery();
						}
					lk_Transaction.Commit();
					return li_Count;
				}
				catch
				{
					lk_Transaction.Rollback();
					throw;
				}
			}
		}

		public IEnumerable<KeyValuePair<String, r_Expirable>> FindAll(String as_KeySearchPattern)
		{
			// The relative pattern gets the prefix in front, so "*" covers only this instance's
			// keys when a prefix is set.
			as_KeySearchPattern = ToAbsoluteKey(as_KeySearchPattern);
			if (as_KeySearchPattern == null)
				throw new ArgumentNullException("as_KeySearchPattern");
			var lk_Serializer = mk_SerializerFactory.Create();
			var lk_List = new List<KeyValuePair<String, r_Expirable>>();
			using(k_ConnectionSession lk_Session = Connect())
			using(DbCommand lk_Command = CreateSelectAllCommand(as_KeySearchPattern))
			{
				lk_Command.Connection = lk_Session;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
				{
					while (lk_Reader.Read())
					{
						lk_List.Add(GetPairFromReader(lk_Reader, lk_Serializer));
					}
				}
			}
			return lk_List;
		}

		public Int32 RemoveAll(String as_KeySearchPattern)
		{
			as_KeySearchPattern = ToAbsoluteKey(as_KeySearchPattern);
			if (as_KeySearchPattern == null)
				throw new ArgumentNullException("as_KeySearchPattern");
			using(k_ConnectionSession lk_Session = Connect())
			using(DbCommand lk_Command = CreateDeleteAllCommand(as_KeySearchPattern))
			using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
			{
				try
				{
					lk_Command.Connection = lk_Session;
					lk_Command.Transaction = lk_Transaction;
					var li_Count = lk_Command.ExecuteNonQuery();
					lk_Transaction.Commit();
					return li_Count;
				}
				catch
				{
					lk_Transaction.Rollback();
					throw;
				}
			}
		}

		public IEnumerable<KeyValuePair<String, r_Expirable>> FindExpired()
		{
			// Limits the scan to the prefix with a trailing '*'. With no prefix, null is passed to
			// mean the whole store.
			var ls_Key = ms_KeyPrefix != null ? ms_KeyPrefix + "*" : null;
			var lk_Serializer = mk_SerializerFactory.Create();
			var lk_List = new List<KeyValuePair<String, r_Expirable>>();
			using (k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateSelectExpiredCommand(ls_Key))
			{
				lk_Command.Connection = lk_Session;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
				{
					while (lk_Reader.Read())
					{
						lk_List.Add(GetPairFromReader(lk_Reader, lk_Serializer));
					}
				}
			}
			return lk_List;
		}

		public Int32 RemoveExpired()
		{
			var ls_Key = ms_KeyPrefix != null ? ms_KeyPrefix + "*" : null;
			using(k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateDeleteExpiredCommand(ls_Key))
			using (DbTransaction lk_Transaction = lk_Session.BeginTransaction())
			{
				try
				{
					lk_Command.Connection = lk_Session;
					lk_Command.Transaction = lk_Transaction;
					var li_Count = lk_Command.ExecuteNonQuery();
					lk_Transaction.Commit();
					return li_Count;
				}
				catch
				{
					lk_Transaction.Rollback();
					throw;
				}
			}
		}

		/// <summary>
		/// Inserts a new key. If the database rejects the insert, expired rows for that exact key
		/// are cleared and the insert is tried once more. Otherwise ArgumentException "Duplicate
		/// key" is thrown.
		/// </summary>
		public void Add(String as_Key, r_Expirable ar_Item)
		{
			as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			var lk_Serializer = mk_SerializerFactory.Create();
			Byte lc_ValueType;
			Byte[] lk_ValueBytes = this.SerializeValue(out lc_ValueType, ar_Item.Value, lk_Serializer);
			using (k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateInsertCommand(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime))
			{
				lk_Command.Connection = lk_Session;
				try
				{
					// This ArgumentException is not a DbException, so it skips the catch block
					// below and reaches the caller directly.
					if (lk_Command.ExecuteNonQuery() <= 0)
						throw new ArgumentException("Duplicate key", "as_Key");
				}
				catch (DbException)
				{
					Boolean lb_Retry = false;
					// The key itself is passed as the pattern, so only an expired row with this
					// key is removed. A retry is worthwhile only if that delete hit something.
					using(DbCommand lk_VacuumCommand = CreateDeleteExpiredCommand(as_Key))
						try
						{
							lk_VacuumCommand.Connection = lk_Session;
							lb_Retry = lk_VacuumCommand.ExecuteNonQuery() > 0;
						}
						catch
						{
						}
					if (lb_Retry)
					{
						try
						{
							using (DbCommand lk_RetryCommand = CreateInsertCommand(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime))
							{
								lk_RetryCommand.Connection = lk_Session;
								lk_RetryCommand.ExecuteNonQuery();
							}
						}
						catch (DbException)
						{
							lb_Retry = false;
						}
					}
					if(!lb_Retry)
						throw new ArgumentException("Duplicate key", "as_Key");
				}
			}
		}

		/// <summary>
		/// Treats the scalar from the subclass command as a count; any value above 0 means the key
		/// exists.
		/// </summary>
		public Boolean ContainsKey(String as_Key)
		{
			as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			using (k_ConnectionSession lk_Session = Connect())
			using (DbCommand lk_Command = CreateContainsKeyCommand(as_Key))
			{
				if (lk_Command == null)
					return false;
				lk_Command.Connection = lk_Session;
				return Convert.ToInt32(lk_Command.ExecuteScalar()) > 0;
			}
		}

		/// <summary>
		/// Every read of this property runs a query and returns a new list of relative keys; later
		/// changes to the list are not written back.
		/// </summary>
		public ICollection<String> Keys
		{
			get 
			{
				using (k_ConnectionSession lk_Session = Connect())
				{
					var lk_List = new List<String>();
					using (DbCommand lk_Command = CreateSelectKeysCommand())
					{
						lk_Command.Connection = lk_Session;
						using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
						{
							while (lk_Reader.Read())
								lk_List.Add(GetKeyFromReader(lk_Reader));
						}
					}
					return lk_List;
				}
			}
		}

		public Boolean Remove(String as_Key)
		{
			return this.Remove(as_Key, true);
		}

		public Boolean TryGetValue(String as_Key, out r_Expirable ar_Item)
		{
			return this.TryGetValue(as_Key, true, out ar_Item);
		}

		/// <summary>
		/// Like Keys, each read runs a query and builds a fresh list. Which rows it covers depends
		/// on the subclass command.
		/// </summary>
		public ICollection<r_Expirable> Values
		{
			get
			{
				var lk_Serializer = mk_SerializerFactory.Create();
				var lk_List = new List<r_Expirable>();
				using(k_ConnectionSession lk_Session = Connect())
				using (DbCommand lk_Command = CreateSelectValuesCommand())
				{
					lk_Command.Connection = lk_Session;
					using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
					{
						while (lk_Reader.Read())
						{
							lk_List.Add(GetItemFromReader(lk_Reader, lk_Serializer));
						}
					}
					return lk_List;
				}
			}
		}

		/// <summary>
		/// An upsert: update first, and insert only when no row was updated. Insert failures are
		/// held until the session has been disposed and are then passed to OnInsertFailed.
		/// </summary>
		public void Set(String as_Key, r_Expirable ar_Item)
		{
			as_Key = ToAbsoluteKey(as_Key);
			if (as_Key == null)
				throw new ArgumentNullException("as_Key");
			var lk_Serializer = mk_SerializerFactory.Create();
			Byte lc_ValueType;
			Byte[] lk_ValueBytes = this.SerializeValue(out lc_ValueType, ar_Item.Value, lk_Serializer);
			Int32 li_Result;
			Exception lk_InsertException = null;
			using (k_ConnectionSession lk_Session = Connect())
			{
				using (DbCommand lk_Command = CreateUpdateCommand(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime))
				{
					lk_Command.Connection = lk_Session;
					li_Result = lk_Command.ExecuteNonQuery();
				}
				if (li_Result <= 0)
				{
					try
					{
						using (DbCommand lk_Command = CreateInsertCommand(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime))
						{
							lk_Command.Connection = lk_Session;
							li_Result = lk_Command.ExecuteNonQuery();
						}
					}
					catch (Exception lk_Exception)
					{
						lk_InsertException = lk_Exception;
					}
				}
			}
			if (lk_InsertException != null)
				this.OnInsertFailed(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime, new Exception("Failed to set blackboard key '" + as_Key + "'.\n'" + lk_InsertException.Message, lk_InsertException));
			else if (li_Result <= 0)
				this.OnInsertFailed(as_Key, lk_ValueBytes, lc_ValueType, ar_Item.ExpirationTime, new System.Data.DataException("Could not insert key " + as_Key + " into blackboard"));
		}

		/// <summary>
		/// Because TryGetValue swallows errors, the getter throws KeyNotFoundException for database
		/// failures as well as for missing keys.
		/// </summary>
		public r_Expirable this[String as_Key]
		{
			get
			{
				r_Expirable lr_Value;
				if (!this.TryGetValue(as_Key, out lr_Value))
					throw new KeyNotFoundException();
				return lr_Value;
			}
			set
			{
				this.Set(as_Key, value);
			}
		}

		public void Add(KeyValuePair<String, r_Expirable> ar_Item)
		{
			this.Add(ar_Item.Key, ar_Item.Value);
		}

		/// <summary>
		/// With a prefix, "*" becomes prefix + "*", so only this instance's keys are removed.
		/// </summary>
		public void Clear()
		{
			this.RemoveAll("*");
		}

		/// <summary>
		/// Equality uses r_Expirable.Equals, so both the value and the expiration stored in the
		/// item take part, as that method defines.
		/// </summary>
		public Boolean Contains(KeyValuePair<String, r_Expirable> ar_Item)
		{
			r_Expirable lr_Value;
			if (TryGetValue(ar_Item.Key, out lr_Value))
				return ar_Item.Value.Equals(lr_Value);
			return false;
		}

		/// <summary>
		/// FindAll returns a List, so the cast normally succeeds and the fallback copy is not
		/// needed.
		/// </summary>
		public void CopyTo(KeyValuePair<String, r_Expirable>[] ar_Array, Int32 ai_ArrayIndex)
		{
			IEnumerable<KeyValuePair<String, r_Expirable>> items = FindAll("*");
			ICollection<KeyValuePair<String, r_Expirable>> lk_List = items as List<KeyValuePair<String, r_Expirable>>;
			if (lk_List == null)
				lk_List = new List<KeyValuePair<String, r_Expirable>>(items);
			lk_List.CopyTo(ar_Array, ai_ArrayIndex);
		}

		public int Count
		{
			get 
			{
				using (k_ConnectionSession lk_Session = Connect())
				using (DbCommand lk_Command = CreateSelectCountCommand())
				{
					lk_Command.Connection = lk_Session;
					// Convert.ToInt32 accepts whatever numeric type the provider returns for the
					// count.
					return Convert.ToInt32(lk_Command.ExecuteScalar());
				}
			}
		}

		public Boolean IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// The read and the delete are two separate calls with their own connections. The key is
		/// removed only if the stored item equals the given one.
		/// </summary>
		public Boolean Remove(KeyValuePair<String, r_Expirable> ar_Item)
		{
			r_Expirable lr_Value;
			if (!this.TryGetValue(ar_Item.Key, out lr_Value))
				return false;
			else if (!ar_Item.Value.Equals(lr_Value))
				return false;
			else
				return this.Remove(ar_Item.Key);
		}

		public IEnumerator<KeyValuePair<String, r_Expirable>> GetEnumerator()
		{
			return this.FindAll("*").GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		/// <summary>
		/// Nothing needs releasing here, because every operation opens and disposes its own
		/// session.
		/// </summary>
		void IDisposable.Dispose()
		{
		}

		/// <summary>
		/// Wraps one connection for an operation. Dispose closes it only when this session opened
		/// it, so a connection passed in from outside stays open.
		/// </summary>
		protected class k_ConnectionSession : IDisposable 
		{
			public readonly DbConnection Connection;
			public readonly Boolean IsShared;
			/// <summary>
			/// The implicit conversion is what lets callers assign a session directly to
			/// DbCommand.Connection.
			/// </summary>
			public static implicit operator DbConnection(k_ConnectionSession ak_Session)
			{
				return ak_Session.Connection;
			}
			public k_ConnectionSession(k_DataBlackboardBase ak_Blackboard)
			{
				// ProviderFactory.OpenConnection returns the connection already open, so commands
				// can run on it directly.
				Connection = ak_Blackboard.OpenConnection();
			}
			/// <summary>
			/// Marks the connection as shared, so this session never disposes it.
			/// </summary>
			public k_ConnectionSession(DbConnection ak_Connection)
			{
				Connection = ak_Connection;
				IsShared = true;
			}
			public DbTransaction BeginTransaction()
			{
				return Connection.BeginTransaction();
			}
			public void Dispose()
			{
				if (IsShared)
					return;
				Connection.Dispose();
			}
		}
	}
}
