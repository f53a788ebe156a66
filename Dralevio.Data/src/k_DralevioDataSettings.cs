/*
 * Holds the "Dralevio.Data" configuration section: named connection strings, per-table cache
 * settings and an optional source path. It is read and written as XML by
 * k_ConfigurationElementProcessor, which is driven by the attributes on the properties.
 * GetConnection first looks for a name in this section and otherwise hands the lookup to
 * k_ConnectionStringSettings.GetConnection.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using Dralevio.Configuration;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Data
{
	/// <summary>
	/// Data settings section.
	/// </summary>
	[ConfigurationElement]
	[XmlRoot("Dralevio.Data")]
	public class k_DralevioDataSettings : IXmlSerializable
	{
		/// <summary>
		/// Gets the data settings from the configuration.
		/// </summary>
		/// <param name="ak_Configuration">The config.</param>
		public static k_DralevioDataSettings GetSettings(
			IConfiguration ak_Configuration)
		{
			// The element name passed here matches the XmlRoot name of the class.
			return ak_Configuration.GetElement<k_DralevioDataSettings>(
				"Dralevio.Data");
		}

		/// <summary>
		/// Gets the connection.
		/// </summary>
		/// <param name="ak_Configuration">The config.</param>
		/// <param name="as_ConnectionName">Name of connection to find.</param>
		public static k_ConnectionStringSetting GetConnection(
			IConfiguration ak_Configuration, string as_ConnectionName)
		{
			k_ConnectionStringSetting k_Setting;
			k_DralevioDataSettings k_PrSettings = GetSettings(ak_Configuration);
			// The checks run left to right, so a missing section or a null dictionary falls
			// through to the fallback instead of throwing.
			if (k_PrSettings != null && k_PrSettings.ConnectionStrings != null &&
				k_PrSettings.ConnectionStrings.TryGetValue(as_ConnectionName,
					out k_Setting))
				return k_Setting;

			// This is reached whenever this section does not define the name, including when the
			// section itself is absent.
			return k_ConnectionStringSettings.GetConnection(
				ak_Configuration, as_ConnectionName);
		}

		/// <summary>
		/// Connection string settings.
		/// </summary>
		[ConfigurationProperty("ConnectionStrings")]
		[ConfigurationDictionary("Add", "Name")]
		public Dictionary<string,k_ConnectionStringSetting>
			ConnectionStrings
		{
			get
			{
				return mk_ConnectionStrings;
			}
			set
			{
				mk_ConnectionStrings = value;
			}
		}

		/// <summary>
		/// Caching settings.
		/// </summary>
		[ConfigurationProperty("CacheSettings")]
		[ConfigurationList("Cache")]
		public List<k_CacheSettings> CacheSettings
		{
			get
			{
				return mk_CacheSettings;
			}
			set
			{
				mk_CacheSettings = value;
			}
		}

		/// <summary>
		/// Gets/sets source path - used when settings are added using
		/// "configSource" syntax.
		/// </summary>
		[ConfigurationProperty("src")]
		public string Source
		{
			get
			{
				return ms_Source;
			}
			set
			{
				ms_Source = value;
			}
		}


		#region IXmlSerializable Members

		/// <summary>
		/// Returns null, which is the usual value for GetSchema in IXmlSerializable.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// The processor fills the properties of this same instance from the reader, according to
		/// the configuration attributes on the type.
		/// </summary>
		public void ReadXml(XmlReader ak_Reader)
		{
			k_XmlElementReader k_Reader = new k_XmlElementReader(ak_Reader);

			k_ConfigurationElementProcessor k_Proc =
				new k_ConfigurationElementProcessor(typeof(
					k_DralevioDataSettings), null);

			k_Proc.Read(this, k_Reader);
		}

		/// <summary>
		/// Writing uses the same attribute-driven processor as reading, so properties round-trip
		/// through the same element names.
		/// </summary>
		public void WriteXml(XmlWriter ak_Writer)
		{
			k_ConfigurationElementProcessor k_Proc =
				new k_ConfigurationElementProcessor(typeof(
					k_DralevioDataSettings), null);

			k_XmlElementWriter k_Writer = new k_XmlElementWriter(ak_Writer);

			k_Proc.Write(this, k_Writer);
		}

		#endregion

		/// <summary>
		/// Stays null until configuration reading or the setter assigns it; GetConnection checks
		/// for that.
		/// </summary>
		private Dictionary<string,k_ConnectionStringSetting> mk_ConnectionStrings;

		private List<k_CacheSettings> mk_CacheSettings;

		private string ms_Source;
	}
}
