/*
 * Exercises the data layer against throw-away SQLite databases. It covers the provider that maps
 * named connection settings to ADO.NET factories and its command helpers, and the SQLite
 * blackboard store with prefix-scoped boards, expiry, pattern search and change exchange between
 * two databases. It also covers reading configuration elements from a table and loading data
 * settings from XML into the data component. xUnit creates a new instance per test, and each
 * instance makes its own temp directory in the constructor and deletes it in Dispose, so every
 * test starts on fresh files. Several tests bypass the API through Scalar to check stored columns
 * such as Version and ValueType with raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Xml;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Configuration.ReaderWriter;
using Dralevio.Data;
using Dralevio.Data.Collections.SpecializedT;
using Dralevio.Data.Configuration;
using Microsoft.Practices.Unity;
using Xunit;

namespace GarmeVan.Tests.Data
{
	/// <summary>
	/// The test expects the BLOB column to arrive in the object-typed Data property as a byte
	/// array.
	/// </summary>
	[ConfigurationElement]
	public class k_BlobRow
	{
		[ConfigurationProperty] public string Name { get; set; }
		[ConfigurationProperty] public object Data { get; set; }
	}

	/// <summary>
	/// The test expects Rows to hold one k_BlobRow per row of table t, in insertion order.
	/// </summary>
	public class k_BlobTable
	{
		[ConfigurationProperty("Rows")] [ConfigurationList("Row")] public List<k_BlobRow> Rows { get; set; }
	}

	public class DataTests : IDisposable
	{
		/// <summary>
		/// A GUID without dashes gives each instance its own directory, so tests running in
		/// parallel do not share database files.
		/// </summary>
		private readonly string ms_Dir = Path.Combine(Path.GetTempPath(), "dralevio-data-" + Guid.NewGuid().ToString("N"));

		public DataTests()
		{
			Directory.CreateDirectory(ms_Dir);
		}

		public void Dispose()
		{
			// An IOException, for example from a file that is still locked, is swallowed so
			// cleanup cannot fail a test; the directory is then left in the temp folder.
			try { Directory.Delete(ms_Dir, true); } catch (IOException) { }
		}

		private string DbPath(string as_Name)
		{
			return Path.Combine(ms_Dir, as_Name);
		}

		/// <summary>
		/// Builds a provider from a one-entry settings map named x, which has no connection string,
		/// only to obtain the SQLite factory; each access builds a new provider.
		/// </summary>
		private static DbProviderFactory Sqlite
		{
			get
			{
				var lk_Settings = new Dictionary<string, k_ConnectionStringSetting> { { "x", new k_ConnectionStringSetting { ProviderName = "System.Data.SQLite" } } };
				return new k_DbDataProvider(lk_Settings, "x").GetFactory();
			}
		}

		/// <summary>
		/// Computed once when the class is first used, so items stored with it stay live for any
		/// test that finishes within the hour.
		/// </summary>
		private static readonly DateTime Later = DateTime.UtcNow.AddHours(1);

		/// <summary>
		/// Opens a new connection per call and converts the first column to long; for a statement
		/// such as DELETE the null result converts to 0 and is ignored.
		/// </summary>
		private long Scalar(string as_Db, string as_Sql)
		{
			using (DbConnection lk_Connection = Sqlite.OpenConnection("Data Source=" + DbPath(as_Db)))
				return Convert.ToInt64(lk_Connection.ExecuteScalar(as_Sql));
		}

		[Fact]
		public void ProviderAndHelpers_RunOnSQLite()
		{
			// Default is a real SQLite file, Bad names a provider that is not registered, and Sql
			// has no ProviderName at all.
			var lk_Settings = new Dictionary<string, k_ConnectionStringSetting>
			{
				{ "Default", new k_ConnectionStringSetting { ConnectionString = "Data Source=" + DbPath("p.db"), ProviderName = "System.Data.SQLite" } },
				{ "Bad", new k_ConnectionStringSetting { ConnectionString = "x", ProviderName = "No.Such.Provider" } },
				{ "Sql", new k_ConnectionStringSetting { ConnectionString = "x" } },
			};
			var lk_Provider = new k_DbDataProvider(lk_Settings, "Default");
			// With no ProviderName set, the provider reports System.Data.SqlClient.
			Assert.Equal("System.Data.SqlClient", lk_Provider.GetProviderName("Sql"));
			// An unknown provider gives a null factory, while CreateConnection turns both that
			// case and an unknown name into ArgumentException.
			Assert.Null(lk_Provider.GetFactory("Bad"));
			Assert.Throws<ArgumentException>(() => lk_Provider.CreateConnection("Bad"));
			Assert.Throws<ArgumentException>(() => lk_Provider.CreateConnection("Missing"));

			// With no name, CreateConnection uses the default name given to the constructor.
			using (DbConnection lk_Connection = lk_Provider.CreateConnection())
			{
				lk_Connection.Open();
				lk_Connection.ExecuteNonQuery("CREATE TABLE t (Name TEXT, Stamp DATETIME, Data BLOB)");
				using (DbTransaction lk_Transaction = lk_Connection.BeginTransaction())
				using (DbCommand lk_Command = lk_Transaction.CreateCommand("INSERT INTO t VALUES (@Name, @Stamp, @Data)"))
				{
					lk_Command.AddParameter("@Name", "a");
					// The read below expects this value back as SqlDateTime.MaxValue.Value, so
					// dates are clamped into the SqlDateTime range.
					lk_Command.AddParameter("@Stamp", DateTime.MaxValue);
					lk_Command.AddParameter("@Data", new byte[] { 1, 2 });
					Assert.Equal(1, lk_Command.ExecuteNonQuery());
					lk_Transaction.Commit();
				}
				// A command made straight from the factory has no connection, so it must be
				// attached before it runs.
				using (DbCommand lk_Command = lk_Provider.GetFactory().CreateCommand("SELECT Stamp, Data FROM t WHERE Name = @Name"))
				{
					lk_Command.Connection = lk_Connection;
					lk_Command.AddParameter("@Name", "a");
					using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
					{
						Assert.True(lk_Reader.Read());
						Assert.Equal(SqlDateTime.MaxValue.Value, lk_Reader.GetDateTime(0));
						Assert.Equal(new byte[] { 1, 2 }, (byte[])lk_Reader.GetValue(1));
					}
				}
			}
			// CheckDateTime clamps the low end too: DateTime.MinValue comes back as
			// SqlDateTime.MinValue.Value.
			Assert.Equal(SqlDateTime.MinValue.Value, DateTime.MinValue.CheckDateTime());
			// An empty string as the second argument makes CreatePagingCommand throw
			// ArgumentNullException rather than build a command.
			Assert.Throws<ArgumentNullException>(() => lk_Provider.CreateConnection().CreatePagingCommand("SELECT * FROM t", "", 0, 10));
		}

		[Fact]
		public void Blackboard_SetsGetsFindsAndExpires()
		{
			// Seeds a file that is not a valid database; CreateForPath is expected to move it
			// aside to one b.db.bak* file with its text unchanged and then start a new store.
			File.WriteAllText(DbPath("b.db"), "a damaged database file");
			using (var lk_Manager = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("b.db"), null))
			{
				Assert.Equal("a damaged database file", File.ReadAllText(Directory.GetFiles(ms_Dir, "b.db.bak*").Single()));
				// Both boards live in the same table and are told apart by prefix, so the other.
				// entry must survive every app. removal below.
				IBlackboard lk_Board = lk_Manager.Get("app.");
				IBlackboard lk_Other = lk_Manager.Get("other.");
				lk_Other.Set("user.1.name", new r_Expirable("other", Later));
				foreach (var ls_Key in new[] { "user.1.name", "user.2.name", "user.10.name", "user.1.mail", "a_b", "axb" })
					lk_Board.Set(ls_Key, new r_Expirable(ls_Key, Later));
				// Already expired when written: the indexer stores it, TryGetValue treats it as
				// absent, and FindExpired and RemoveExpired still see it.
				lk_Board["gone"] = new r_Expirable(1, DateTime.UtcNow.AddMinutes(-1));

				Assert.Equal("user.1.name", lk_Board["user.1.name"].Value);
				// The * wildcard matches any run of characters, including the two digits of 10,
				// and user.1.mail fails the .name suffix; results are sorted because no order is
				// asserted.
				Assert.Equal(new[] { "user.1.name", "user.10.name", "user.2.name" }, lk_Board.FindAll("user.*.name").Select(ak_Pair => ak_Pair.Key).OrderBy(ak_Key => ak_Key));
				// The ? wildcard matches exactly one character, so user.10.name drops out and 2
				// keys remain.
				Assert.Equal(2, lk_Board.FindAll("user.?.name").Count());
				// The underscore in a pattern is literal, so axb must not match a_*.
				Assert.Equal(new[] { "a_b" }, lk_Board.FindAll("a_*").Select(ak_Pair => ak_Pair.Key));

				r_Expirable lr_Item;
				Assert.False(lk_Board.TryGetValue("gone", out lr_Item));
				Assert.Equal(new[] { "gone" }, lk_Board.FindExpired().Select(ak_Pair => ak_Pair.Key));
				Assert.Equal(1, lk_Board.RemoveExpired());
				// Seven keys were set and the expired one is gone: four user keys, a_b and axb.
				Assert.Equal(6, lk_Board.Count);
				Assert.True(lk_Board.Remove("axb"));
				Assert.False(lk_Board.ContainsKey("axb"));
				// Five rows remain after axb, and RemoveAll stays within the app. prefix.
				Assert.Equal(5, lk_Board.RemoveAll("*"));
				Assert.Equal("other", lk_Other["user.1.name"].Value);

				// One value per stored type, including arrays and a list holding a 4000-character
				// string; each must read back equal to what was written.
				var lk_Values = new object[]
				{
					new[] { "x", "y" }, new byte[] { 1, 2 }, (byte)3, true, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), 1.5m, 2.5,
					Guid.NewGuid(), (short)4, 5, 6L, (sbyte)-7, 8.5f, "s", TimeSpan.FromSeconds(9), (ushort)10, 11u, 12ul,
					new[] { true }, new short[] { 1 }, new[] { 2 }, new[] { 3L }, new[] { 4f }, new[] { 5d }, new ushort[] { 6 },
					new uint[] { 7 }, new ulong[] { 8 }, new[] { new DateTime(2021, 1, 1) }, new[] { TimeSpan.FromDays(1) },
					new List<string> { new string('x', 4000) },
				};
				for (int i = 0; i < lk_Values.Length; ++i)
					lk_Board.Set("v" + i, new r_Expirable(lk_Values[i], Later));
				for (int i = 0; i < lk_Values.Length; ++i)
					Assert.Equal(lk_Values[i], lk_Board["v" + i].Value);
				// The raw key carries the board prefix, so the column is read for app.v29, the
				// list entry.
				Assert.Equal(30, Scalar("b.db", "SELECT ValueType FROM tblBlackboard WHERE Key = 'app.v" + (lk_Values.Length - 1) + "'"));
			}
		}

		[Fact]
		public void Blackboard_AddsOverAnExpiredKey()
		{
			using (var lk_Manager = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("a.db"), null))
			{
				IBlackboard lk_Board = lk_Manager.Get("app.");
				foreach (var ls_Key in new[] { "k1", "k2" })
				{
					// An expired item is written first, so Add finds the key present but expired
					// and must replace it instead of throwing.
					lk_Board[ls_Key] = new r_Expirable(0, DateTime.UtcNow.AddMinutes(-1));
					lk_Board.Add(ls_Key, new r_Expirable(ls_Key, Later));
					Assert.Equal(ls_Key, lk_Board[ls_Key].Value);
				}
				// A live key still makes Add throw ArgumentException.
				Assert.Throws<ArgumentException>(() => lk_Board.Add("k1", new r_Expirable(0, Later)));
			}
		}

		[Fact]
		public void Blackboard_VersionsGoOnAboveTheRowsWhenTheVersionTableIsEmpty()
		{
			using (var lk_Manager = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("v.db"), null))
				for (int i = 0; i < 5; ++i)
					lk_Manager.Get("app.").Set("k" + i, new r_Expirable(i, Later));
			long ll_Max = Scalar("v.db", "SELECT MAX(Version) FROM tblBlackboard");
			// Empties the version counter table; the next write must still get a Version above
			// every existing row.
			Scalar("v.db", "DELETE FROM tblBlackboardVersion");
			using (var lk_Manager = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("v.db"), null))
				lk_Manager.Get("app.").Set("new", new r_Expirable(1, Later));
			Assert.True(Scalar("v.db", "SELECT Version FROM tblBlackboard WHERE Key = 'app.new'") > ll_Max);
		}

		[Fact]
		public void TrackedBoards_ExchangeChangesAndDeletions()
		{
			// The second database acts as the peer that receives changes; both managers get sync.
			// as their third argument.
			using (var lk_Manager = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("t.db"), "sync."))
			using (var lk_Peer = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("peer.db"), "sync."))
			{
				ITrackedBlackboard lk_Board = lk_Manager.GetTracked("sync.a.");
				ITrackedBlackboard lk_Second = lk_Manager.GetTracked("sync.b.");
				lk_Board.Set("k1", new r_Expirable(1, Later));
				lk_Board.Set("k2", new r_Expirable(2, Later));
				long ll_First;
				IEnumerable<KeyValuePair<string, r_Expirable>> lk_Changes;
				// A null start returns every change so far, and ll_First gets the version reached.
				Assert.True(lk_Board.TryGetChanges(null, out ll_First, out lk_Changes));
				Assert.Equal(2, lk_Changes.Count());

				Assert.True(lk_Board.Remove("k1"));
				lk_Board.Set("k3", new r_Expirable(3, Later));
				long ll_Second;
				// Starting just past ll_First returns only later changes; the removal of k1 comes
				// back as an entry whose Value is null, which prints as "k1:".
				Assert.True(lk_Board.TryGetChanges(ll_First + 1, out ll_Second, out lk_Changes));
				Assert.Equal(new[] { "k1:", "k3:3" }, lk_Changes.Select(ak_Pair => ak_Pair.Key + ":" + ak_Pair.Value.Value).OrderBy(ak_Text => ak_Text));

				Assert.True(lk_Board.TryGetChanges(null, out ll_Second, out lk_Changes));
				ITrackedBlackboard lk_PeerBoard = lk_Peer.GetTracked("sync.a.");
				// The peer's own k1 must be deleted by the incoming deletion, and the applied
				// version must then equal ll_Second.
				lk_PeerBoard.Set("k1", new r_Expirable(0, Later));
				lk_PeerBoard.ApplyChanges(ll_Second, lk_Changes);
				Assert.False(lk_PeerBoard.ContainsKey("k1"));
				Assert.Equal(new[] { "k2", "k3" }, lk_PeerBoard.Keys.OrderBy(ak_Key => ak_Key));
				long ll_Applied;
				Assert.True(lk_PeerBoard.TryGetAppliedVersion(out ll_Applied));
				Assert.Equal(ll_Second, ll_Applied);

				lk_Second.Set("x", new r_Expirable(1, Later));
				lk_Second.Remove("x");
				// Board b has a deletion entry for x, yet the call on board a removes only one
				// entry, a's k1 deletion, leaving b's in place.
				Assert.Equal(1, lk_Board.RemoveDeletionChanges(null));
				Assert.True(lk_Second.TryGetChanges(null, out ll_Second, out lk_Changes));
				Assert.Equal(new[] { "x" }, lk_Changes.Select(ak_Pair => ak_Pair.Key));

				ITrackedBlackboard lk_Third = lk_Manager.GetTracked("sync.c.");
				// After a write and Dispose on a tracked board, the version table must match the
				// highest row Version.
				using ((IDisposable)lk_Third)
					lk_Third.Set("k2", new r_Expirable(1, Later));
				Assert.Equal(Scalar("t.db", "SELECT MAX(Version) FROM tblBlackboard"), Scalar("t.db", "SELECT Version FROM tblBlackboardVersion"));
			}
		}

		[Fact]
		public void ChangeHandlers_AreCalledThroughTheManager()
		{
			using (var lk_Manager = k_SQLiteBlackboardManager.CreateForPath(Sqlite, DbPath("h.db"), "sync."))
			{
				var lk_Events = new List<string>();
				BlackboardChangeHandler lk_Handler = (ak_Board, as_Key, ae_Type) => lk_Events.Add(ae_Type + ":" + as_Key);
				// Handlers match on full stored keys by prefix: app.user. with All sees both the
				// set and the removal of user.1 but not other, and sync. with Removed sees only
				// the removal of k.
				lk_Manager.AddChangeHandler("app.user.", e_BlackboardChangeType.All, lk_Handler);
				lk_Manager.AddChangeHandler("sync.", e_BlackboardChangeType.Removed, lk_Handler);

				IBlackboard lk_Board = lk_Manager.Get("app.");
				lk_Board.Set("user.1", new r_Expirable(1, Later));
				lk_Board.Set("other", new r_Expirable(1, Later));
				lk_Board.Remove("user.1");
				ITrackedBlackboard lk_Tracked = lk_Manager.GetTracked("sync.a.");
				lk_Tracked.Set("k", new r_Expirable(1, Later));
				// A change with a default value is applied as a deletion, which raises Removed for
				// k.
				lk_Tracked.ApplyChanges(1, new[] { new KeyValuePair<string, r_Expirable>("k", default(r_Expirable)) });
				Assert.Equal(new[] { "Set:user.1", "Removed:user.1", "Removed:k" }, lk_Events);

				// Removing by delegate drops both registrations, so setting user.2 adds no event.
				lk_Manager.RemoveChangeHandler(lk_Handler);
				lk_Manager.Get("app.").Set("user.2", new r_Expirable(1, Later));
				Assert.Equal(3, lk_Events.Count);
			}
		}

		[Fact]
		public void DbElementReader_ReadsBlobsIntoObjectProperties()
		{
			var lk_Settings = new Dictionary<string, k_ConnectionStringSetting> { { "Default", new k_ConnectionStringSetting { ConnectionString = "Data Source=" + DbPath("r.db"), ProviderName = "System.Data.SQLite" } } };
			// Sets the shared k_DataTools.DbDataProvider before the reader, which is given null,
			// runs; Terminate in finally undoes this even when an assertion fails.
			k_DataTools.DbDataProvider = new k_DbDataProvider(lk_Settings, "Default");
			try
			{
				using (DbConnection lk_Connection = k_DataTools.DbDataProvider.CreateConnection())
				{
					lk_Connection.Open();
					lk_Connection.ExecuteNonQuery("CREATE TABLE t (Name TEXT, Data BLOB); INSERT INTO t VALUES ('a', x'0102'), ('b', x'03')");
				}
				var lk_Table = new k_BlobTable();
				new k_ConfigurationElementProcessor(typeof(k_BlobTable), "t").Read(lk_Table, new k_DbElementReader(null));
				Assert.Equal(new[] { "a:01-02", "b:03" }, lk_Table.Rows.Select(ak_Row => ak_Row.Name + ":" + BitConverter.ToString((byte[])ak_Row.Data)));
			}
			finally
			{
				k_DataTools.Terminate();
			}
		}

		[Fact]
		public void Configuration_IsReadFromXmlAndInitializesTheDataComponent()
		{
			string ls_Config = DbPath("config.xml");
			// Default uses attributes and Other uses child elements for the same fields; the
			// nested section adds its own connection Local and two cache entries.
			File.WriteAllText(ls_Config, @"<Configuration>
  <ConnectionStrings>
    <Add Name=""Default"" ConnectionString=""Data Source=" + DbPath("c.db") + @""" ProviderName=""System.Data.SQLite"" />
    <Add Name=""Other""><ConnectionString>Server=x</ConnectionString><ProviderName>System.Data.SqlClient</ProviderName></Add>
  </ConnectionStrings>
  <Dralevio.Data>
    <ConnectionStrings><Add Name=""Local"" ConnectionString=""Data Source=y"" ProviderName=""System.Data.SQLite"" /></ConnectionStrings>
    <CacheSettings><Cache TableName=""tblA"" MaxRecordCount=""10"" /><Cache TableName=""tblB"" Enabled=""false"" /></CacheSettings>
  </Dralevio.Data>
</Configuration>");
			IConfiguration lk_Config = new k_XmlConfiguration(ls_Config);
			Assert.Equal("System.Data.SQLite", k_ConnectionStringSettings.GetDefaultConnection(lk_Config).ProviderName);
			// Local is found in the nested section, and Other is found in the top-level list.
			Assert.Equal("Data Source=y", k_DralevioDataSettings.GetConnection(lk_Config, "Local").ConnectionString);
			Assert.Equal("Server=x", k_DralevioDataSettings.GetConnection(lk_Config, "Other").ConnectionString);
			k_DralevioDataSettings lk_Settings = k_DralevioDataSettings.GetSettings(lk_Config);

			// Writes the settings back out and reads them into a new object to check the round
			// trip.
			var lk_Text = new StringWriter();
			using (XmlWriter lk_Writer = XmlWriter.Create(lk_Text))
			{
				lk_Writer.WriteStartElement("Dralevio.Data");
				lk_Settings.WriteXml(lk_Writer);
				lk_Writer.WriteEndElement();
			}
			var lk_Copy = new k_DralevioDataSettings();
			using (XmlReader lk_Reader = XmlReader.Create(new StringReader(lk_Text.ToString())))
			{
				lk_Reader.MoveToContent();
				lk_Copy.ReadXml(lk_Reader);
			}
			// tblB sets no MaxRecordCount and comes back with 25600, and tblA, which sets no
			// Enabled, comes back enabled.
			Assert.Equal(new[] { "tblA:True:10", "tblB:False:25600" }, lk_Copy.CacheSettings.Select(ak_Cache => ak_Cache.TableName + ":" + ak_Cache.Enabled + ":" + ak_Cache.MaxRecordCount));
			Assert.Equal("Data Source=y", lk_Copy.ConnectionStrings["Local"].ConnectionString);

			var lk_Arguments = new k_DataComponent.k_Arguments();
			using (XmlReader lk_Reader = XmlReader.Create(new StringReader(@"<Arguments xmlns=""http://schemas.dralevio.example/Pcf/LoaderConfig/2006"">
  <ConnectionSettings><ConfigurationName>ConnectionStrings</ConfigurationName><ConfigurationPath>" + ls_Config + @"</ConfigurationPath><DefaultConnectionName>Default</DefaultConnectionName></ConnectionSettings>
  <Cache TableName=""tblC"" MaxRecordCount=""5"" />
</Arguments>")))
			{
				lk_Reader.MoveToContent();
				lk_Arguments.ReadXml(lk_Reader);
			}
			Assert.Equal(5, lk_Arguments.CacheSettings.Single().MaxRecordCount);

			var lk_Container = new UnityContainer();
			var lk_Component = new k_DataComponent();
			// After Initialize, the container resolves the same provider as
			// k_DataTools.DbDataProvider; after Dispose, both are gone, as the asserts after
			// finally check.
			lk_Component.Initialize(new k_UnityServiceLocator(lk_Container), lk_Arguments);
			try
			{
				var lk_Provider = lk_Container.Resolve<IDbDataProvider>();
				Assert.Same(k_DataTools.DbDataProvider, lk_Provider);
				using (DbConnection lk_Connection = lk_Provider.CreateConnection())
				{
					lk_Connection.Open();
					Assert.Equal(1L, Convert.ToInt64(lk_Connection.ExecuteScalar("SELECT 1")));
				}
			}
			finally
			{
				lk_Component.Dispose();
			}
			Assert.Null(k_DataTools.DbDataProvider);
			Assert.ThrowsAny<ResolutionFailedException>(() => lk_Container.Resolve<IDbDataProvider>());
		}
	}
}
