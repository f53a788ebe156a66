/*
 * Wraps the ConnectionStrings configuration element as a dictionary of named
 * k_ConnectionStringSetting entries and offers static lookups over it. Each lookup fetches the
 * element from the given IConfiguration again. It returns null instead of throwing when the
 * element, its dictionary or the requested name is absent. XML reading and writing are handed to a
 * k_ConfigurationElementProcessor built for this type, which works through k_XmlElementReader and
 * k_XmlElementWriter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Dralevio.Configuration;
using Dralevio.Configuration.ReaderWriter;


namespace Dralevio.Data
{
	[ConfigurationElementAttribute]
	[XmlRoot( "ConnectionStrings" )]
	public class k_ConnectionStringSettings : IXmlSerializable
	{
		public static k_ConnectionStringSettings GetSettings(IConfiguration ak_Configuration)
		{
			return ak_Configuration.GetElement<k_ConnectionStringSettings>("ConnectionStrings");
		}

		public static k_ConnectionStringSetting GetConnection(IConfiguration ak_Configuration, string as_ConnectionName)
		{
			k_ConnectionStringSetting r;
			k_ConnectionStringSettings css = GetSettings(ak_Configuration);
			if (css != null && css.Items != null && css.Items.TryGetValue(as_ConnectionName, out r))
			{
				return r;
			}
			return null;
		}

		public static k_ConnectionStringSetting GetDefaultConnection(IConfiguration ak_Configuration)
		{
			k_ConnectionStringSetting r;
			k_ConnectionStringSettings css = GetSettings(ak_Configuration);
			if (css == null || css.Items == null)
			{
				return null;
			}
			// Three names are tried in order, "Default", then "default", then the empty name, and
			// the first hit wins.
			if (css.Items.TryGetValue("Default", out r))
			{
				return r;
			}
			if (css.Items.TryGetValue("default", out r))
			{
				return r;
			}
			if (css.Items.TryGetValue(String.Empty, out r))
			{
				return r;
			}
			return null;
		}

		#region XML read/write

		[ConfigurationProperty]
		[ConfigurationDictionary( "Add", "Name" )]
		public Dictionary<string, k_ConnectionStringSetting> Items
		{
			get { return mk_ConnectionStrings; }
			set { mk_ConnectionStrings = value; }
		}
		Dictionary<string, k_ConnectionStringSetting> mk_ConnectionStrings;

		public XmlSchema GetSchema()
		{
			// No schema is supplied; the processor alone decides the XML layout.
			return null;
		}

		public void ReadXml(XmlReader ak_Reader)
		{
			k_XmlElementReader w = new k_XmlElementReader(ak_Reader);

			k_ConfigurationElementProcessor cep = new k_ConfigurationElementProcessor(typeof(k_ConnectionStringSettings), null);
			cep.Read(this, w);
		}

		public void WriteXml(XmlWriter ak_Writer)
		{
			k_ConfigurationElementProcessor cep = new k_ConfigurationElementProcessor(typeof(k_ConnectionStringSettings), null);
			k_XmlElementWriter w = new k_XmlElementWriter(ak_Writer);

			cep.Write(this, w);
		}
		
		#endregion XML read/write
	}
}
