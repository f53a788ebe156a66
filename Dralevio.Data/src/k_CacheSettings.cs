/*
 * Caching options for one table. k_SchemaCache passes MaxRecordCount and Enabled into
 * k_TableSchema, where a disabled entry or a count of zero turns record caching off. Each
 * constructor keeps the two values consistent: enabled starts at DefaultMaxRecordCount, disabled
 * starts at 0.
 */
using System;
using Dralevio.Configuration;

namespace Dralevio.Data
{
	/// <summary>
	/// Caching settings for a table.
	/// </summary>
	[ConfigurationElement]
	public class k_CacheSettings
	{
		/// <summary>
		/// Default maximal number of records to cache.
		/// </summary>
		public const int DefaultMaxRecordCount = 25600;

		/// <summary>
		/// Initializes a new instance with caching enabled.
		/// </summary>
		public k_CacheSettings()
			: this(true)
		{
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="ab_CacheEnabled">Whether caching is enabled.</param>
		public k_CacheSettings(bool ab_CacheEnabled)
		{
			mb_Enabled = ab_CacheEnabled;
			// For example, new k_CacheSettings(false) gives Enabled false and MaxRecordCount 0,
			// and new k_CacheSettings(true) gives 25600.
			mi_MaxRecordCount = ab_CacheEnabled ? DefaultMaxRecordCount : 0;
		}

		/// <summary>
		/// Initializes a new instance with caching enabled.
		/// </summary>
		/// <param name="ai_MaxRecordCount">Maximal number of records to cache.</param>
		public k_CacheSettings(int ai_MaxRecordCount)
		{
			// Zero is accepted here and means that no records are kept once the value reaches
			// k_TableSchema.
			if (ai_MaxRecordCount < 0)
				throw new ArgumentException(
					"Maximal record count must be non-negative",
					"ai_MaxRecordCount");

			mb_Enabled = true;
			mi_MaxRecordCount = ai_MaxRecordCount;
		}

		/// <summary>
		/// Name of the table.
		/// </summary>
		[ConfigurationProperty("TableName", IsRequired = true)]
		public string TableName
		{
			get
			{
				return ms_TableName;
			}
			set
			{
				ms_TableName = value;
			}
		}

		/// <summary>
		/// Whether caching is enabled.
		/// </summary>
		[ConfigurationProperty("Enabled", DefaultValue = true)]
		public bool Enabled
		{
			get
			{
				return mb_Enabled;
			}
			set
			{
				mb_Enabled = value;
			}
		}

		/// <summary>
		/// Maximal number of records to cache.
		/// </summary>
		[ConfigurationProperty("MaxRecordCount", DefaultValue = DefaultMaxRecordCount)]
		public int MaxRecordCount
		{
			get
			{
				return mi_MaxRecordCount;
			}
			// The setter does not check the range; a negative value with Enabled true is rejected
			// later by the k_TableSchema constructor.
			set
			{
				mi_MaxRecordCount = value;
			}
		}

		/// <summary>
		/// The key under which k_DataComponent registers these settings in k_SchemaCache.
		/// </summary>
		private string ms_TableName;

		private bool mb_Enabled;

		private int mi_MaxRecordCount;
	}
}
