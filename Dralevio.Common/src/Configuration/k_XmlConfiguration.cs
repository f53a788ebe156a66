using System;
using System.Xml;
using System.Xml.Serialization;

namespace Dralevio.Configuration
{
	/// <summary>
	/// Configuration held in an XML file; an element is found by name and read by its own ReadXml.
	/// </summary>
	public class k_XmlConfiguration : IConfiguration
	{
		private readonly string ms_Path;

		/// <param name="as_Path">File path; null for the application's configuration file.</param>
		public k_XmlConfiguration(string as_Path)
		{
			ms_Path = as_Path ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
		}

		public T GetElement<T>(string as_Name)
		{
			using (XmlReader lk_Reader = XmlReader.Create(ms_Path, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true }))
			{
				if (!lk_Reader.ReadToFollowing(as_Name))
					return default(T);
				T lk_Element = Activator.CreateInstance<T>();
				((IXmlSerializable)lk_Element).ReadXml(lk_Reader);
				return lk_Element;
			}
		}
	}
}
