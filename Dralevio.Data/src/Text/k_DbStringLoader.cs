/*
 * Loads translated strings from a SQL Server string table into an IStringDictionary, one language
 * at a time, and resolves string names to ids. On first use the loader checks which optional
 * columns the translation table has. It then builds two shared query commands whose seven result
 * columns keep fixed positions either way, and a lock serializes their use. TryLoad runs these
 * queries for each requested language until the requested id is found with text. Every row it
 * reads, including rows without text, is added to the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Dralevio.Common;
using Dralevio.Common.Text;

namespace Dralevio.Data.Text
{
	public class k_DbStringLoader : IStringLoader
	{
		/// <summary>
		/// Bits record which optional columns the translation table has; BuildSelectCommands and
		/// CreateStringFromReader test them.
		/// </summary>
		[Flags]
		protected enum e_MetaType : byte
		{
			Unknown = 0xFF,
			None = 0x00,
			Encoded = 0x01,
			HasWidth = 0x02,
			Expandable = 0x04,
		}

		protected e_MetaType me_MetaType;

		protected SqlCommand mk_SelectCommand;
		protected SqlCommand mk_AnySelectCommand;
		protected object mk_SyncRoot = new object();

		/// <summary>
		/// Asks the connection's schema for the columns of tblStringTranslation, with restrictions
		/// for catalog, owner, table and column, and sets one bit per optional column found; any
		/// failure yields None, so the queries use constant placeholders instead.
		/// </summary>
		private static e_MetaType ReadSupportedMetaType()
		{
			try
			{
				using (k_SqlCon lk_Con = new k_SqlCon())
				{
					DataTable lk_Table = lk_Con.Connection.GetSchema("Columns", new string[] { lk_Con.Connection.Database, null, "tblStringTranslation", null });
					e_MetaType le_Result = e_MetaType.None;
					if (lk_Table.Select("COLUMN_NAME='IsHtml'").Length > 0)
					{
						le_Result |= e_MetaType.Encoded;
					}
					if (lk_Table.Select("COLUMN_NAME='Width'").Length > 0)
					{
						le_Result |= e_MetaType.HasWidth;
					}
					if (lk_Table.Select("COLUMN_NAME='Expandable'").Length > 0)
					{
						le_Result |= e_MetaType.Expandable;
					}
					return le_Result;
				}
			}
			catch
			{
				return e_MetaType.None;
			}
		}

		public k_DbStringLoader()
		{
		}
		
		protected virtual void BuildSelectCommands()
		{
			lock (mk_SyncRoot)
			{
				me_MetaType = ReadSupportedMetaType();

				// Returns every string in the same group as the requested one. The left join keeps
				// strings that have no translation in that language, giving null text and the
				// requested language as Lcid. Absent columns become constants (0 for the flags, -1
				// for width), so ordinals 4 to 6 stay the same.
				mk_SelectCommand = new SqlCommand(string.Format(
@"SELECT s.Idx, s.StringGroup_Idx, ISNULL(t.Lcid, @PrimaryLang), t.Text, {0}, {1}, {2}
FROM tblString s LEFT JOIN 
	tblStringTranslation t ON (s.Idx = t.String_Idx AND t.PrimaryLang = @PrimaryLang)
WHERE s.StringGroup_Idx = (SELECT TOP 1 StringGroup_Idx FROM tblString WHERE Idx = @StringIdx)",
					(me_MetaType & e_MetaType.Encoded) != 0 ? "ISNULL(t.IsHtml, 0)" : "0 AS IsHtml",
					(me_MetaType & e_MetaType.Expandable) != 0 ? "ISNULL(t.Expandable, 0)" : "0 AS Expandable",
					(me_MetaType & e_MetaType.HasWidth) != 0 ? "ISNULL(t.Width, -1)" : "-1 AS Width"));
				mk_SelectCommand.Parameters.Add("@StringIdx", SqlDbType.Int, 4);
				mk_SelectCommand.Parameters.Add("@PrimaryLang", SqlDbType.Int, 4);

				// Returns one translation of the string in any language. @PrimaryLang is not used
				// by this text but is added so TryLoad can set Parameters[1] on either command.
				mk_AnySelectCommand = new SqlCommand(string.Format(
@"SELECT TOP 1 s.Idx, s.StringGroup_Idx, t.Lcid, t.Text, {0}, {1}, {2}
FROM tblString s INNER JOIN 
	tblStringTranslation t ON (s.Idx = t.String_Idx)
WHERE s.Idx = @StringIdx",
					(me_MetaType & e_MetaType.Encoded) != 0 ? "t.IsHtml" : "0 AS IsHtml",
					(me_MetaType & e_MetaType.Expandable) != 0 ? "t.Expandable" : "0 AS Expandable",
					(me_MetaType & e_MetaType.HasWidth) != 0 ? "ISNULL(t.Width, -1)" : "-1 AS Width"));
				mk_AnySelectCommand.Parameters.Add("@StringIdx", SqlDbType.Int, 4);
				mk_AnySelectCommand.Parameters.Add("@PrimaryLang", SqlDbType.Int, 4);
			}
		}

		/// <summary>
		/// Returns null when the text column is null, though id and language are still filled. A
		/// width of -1 means no width, and a k_StringInfo is created only when a width is set or
		/// the flags differ from the default.
		/// </summary>
		protected virtual string CreateStringFromReader(SqlDataReader ak_Reader, out int ai_Id, out int ai_Lcid, out k_StringInfo ak_StringInfo)
		{
			ak_StringInfo = null;
			ai_Id = (int)ak_Reader.GetValue(0);
			ai_Lcid = (int)ak_Reader.GetValue(2);
			if (ak_Reader.IsDBNull(3))
			{
				return null;
			}
			string ls_Result = (string)ak_Reader.GetValue(3);

			e_StringMetaFlags le_MetaFlags = k_StringInfo.Default.MetaFlags;

			if (true.Equals(ak_Reader.GetValue(4)))
			{
				le_MetaFlags |= e_StringMetaFlags.Encoded;
			}
			if (true.Equals(ak_Reader.GetValue(5)))
			{
				le_MetaFlags |= e_StringMetaFlags.ExpandVariables;
			}
			// Without an Expandable column, the string is marked as already expanded by the
			// database.
			if ((me_MetaType & e_MetaType.Expandable) == 0)
			{
				le_MetaFlags |= e_StringMetaFlags.ExpandedByDb;
			}

			int li_Width = (int)ak_Reader.GetValue(6);
			if (li_Width != -1 || le_MetaFlags != k_StringInfo.Default.MetaFlags)
			{
				ak_StringInfo = new k_StringInfo(le_MetaFlags);

				if (li_Width != -1)
				{
					ak_StringInfo.TryAddMetaProperty("Width", li_Width);
				}
			}
			return ls_Result;
		}

		#region IStringLoader Members

		/// <summary>
		/// Attempts to get a string with the given id for one of the provided LCIDs.
		/// </summary>
		/// <param name="ai_Id">The id of the string to load</param>
		/// <param name="ak_TryLcids">The LCIDs to try, in order</param>
		/// <param name="ak_StringDictionary">The dictionary receiving the loaded strings</param>
		/// <returns>True if the string id was found for one of the given cultures.</returns>
		public bool TryLoad(int ai_Id, int[] ak_TryLcids, IStringDictionary ak_StringDictionary)
		{
			// ak_TryLcids must not be null, since its Length is read first.
			List<int> lk_Tried = new List<int>(ak_TryLcids.Length);
			
			using (k_SqlCon lk_Con = new k_SqlCon())
			{
				lock (mk_SyncRoot)
				{
					if (mk_SelectCommand == null)
					{
						BuildSelectCommands();
					}

					// The wildcard LCID selects the any-language query. As a start value it never
					// equals a masked LCID, which is at most 0x03FF, so the first LCID is always
					// queried.
					const int cli_WildcardSub = 0xFFFF;
					int li_TryingSubCulture = cli_WildcardSub;
					foreach (int li_Lcid in ak_TryLcids)
					{
						// The low ten bits of a Windows LCID hold the primary language, and
						// consecutive LCIDs that share it are queried once: 0x0407 then 0x0807
						// both give 0x007, so only the first runs the query.
						if ((li_Lcid & 0x03FF) != li_TryingSubCulture)
						{
							li_TryingSubCulture = li_Lcid & 0x03FF;
							bool lb_AppearsInGivenCulture = false;

							SqlCommand lk_Command = (li_Lcid == cli_WildcardSub) ? mk_AnySelectCommand : mk_SelectCommand;
							lk_Con.PrepareCommand(lk_Command);
							lk_Command.Parameters[0].Value = ai_Id;
							lk_Command.Parameters[1].Value = li_TryingSubCulture;

							using (SqlDataReader lk_Reader = lk_Command.ExecuteReader())
							{
								while (lk_Reader.Read())
								{
									int li_Idx, li_ReadLcid;
									k_StringInfo lk_StringInfo;
									string ls_String = CreateStringFromReader(lk_Reader, out li_Idx, out li_ReadLcid, out lk_StringInfo);
									ak_StringDictionary.Add(li_Idx, li_ReadLcid, ls_String);
									if (lk_StringInfo != null)
									{
										ak_StringDictionary.AddInfo(li_Idx, li_ReadLcid, lk_StringInfo);
									}
									// Success needs the requested id with non-null text in the
									// requested LCID, in its primary language, or in any language
									// for the wildcard; the other rows of the group are still
									// stored.
									if (li_Idx == ai_Id && ls_String != null && (li_ReadLcid == li_Lcid || (li_ReadLcid == li_TryingSubCulture || li_Lcid == cli_WildcardSub)))
									{
										lb_AppearsInGivenCulture = true;
									}
								}
							}

							if (lb_AppearsInGivenCulture)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Registers the name with the id of the first string that has it; a null or non-int result
		/// returns false.
		/// </summary>
		public bool TryResolveName(string as_Name, IStringDictionary ak_StringDictionary)
		{
			using (k_SqlCon lk_Con = new k_SqlCon())
			{
				SqlCommand lk_Command = lk_Con.CreateCommand("SELECT TOP 1 Idx FROM tblString WHERE Name = @Name");
				lk_Command.Parameters.AddWithValue("@Name", as_Name);
				object lk_Result = lk_Command.ExecuteScalar();

				if (lk_Result is int)
				{
					ak_StringDictionary.AddName(as_Name, (int)lk_Result);
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
