/*
 * Declares a loader that fills a string dictionary with localized texts, their meta information
 * and name-to-id mappings. Also defines the meta flags and the meta information kept for each
 * string.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Text
{
	public interface IStringLoader
	{
		bool TryLoad(int ai_Id, int[] ak_TryLcids, IStringDictionary ak_StringDictionary);
		bool TryResolveName(string as_Name, IStringDictionary ak_StringDictionary);
	}

	public interface IStringDictionary
	{
		void Add(int ai_Id, int ai_Lcid, string as_Text);
		void AddInfo(int ai_Id, int ai_Lcid, k_StringInfo ak_Info);
		void AddName(string as_Name, int ai_Id);
	}

	[Flags]
	public enum e_StringMetaFlags
	{
		None = 0,
		Encoded = 1,
		ExpandVariables = 2,
		ExpandedByDb = 4,
	}

	/// <summary>
	/// Meta information of a localized string.
	/// </summary>
	public class k_StringInfo
	{
		public static readonly k_StringInfo Default = new k_StringInfo(e_StringMetaFlags.None);

		public readonly e_StringMetaFlags MetaFlags;
		public readonly Dictionary<string, object> MetaProperties = new Dictionary<string, object>();

		public k_StringInfo(e_StringMetaFlags ae_MetaFlags)
		{
			MetaFlags = ae_MetaFlags;
		}

		/// <summary>
		/// Keeps the first value stored for a name: a duplicate name returns false and leaves the
		/// stored value unchanged, where Dictionary.Add would throw.
		/// </summary>
		public bool TryAddMetaProperty(string as_Name, object ak_Value)
		{
			if (MetaProperties.ContainsKey(as_Name))
				return false;
			MetaProperties.Add(as_Name, ak_Value);
			return true;
		}
	}
}
