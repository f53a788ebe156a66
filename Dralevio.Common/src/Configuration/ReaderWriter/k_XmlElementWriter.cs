/*
 * Adapts the XmlWriter passed to the constructor to the element writer calls. Each method forwards
 * to that writer and returns true, except WriteElement, which writes nothing and returns false for
 * a null value.
 */
using System.ComponentModel;
using System.Xml;

namespace Dralevio.Configuration.ReaderWriter
{
	/// <summary>
	/// Writes elements into an XmlWriter; the caller owns the writer.
	/// </summary>
	public class k_XmlElementWriter : IConfigurationElementWriter
	{
		private readonly XmlWriter mk_Writer;

		public k_XmlElementWriter(XmlWriter ak_Writer)
		{
			mk_Writer = ak_Writer;
		}

		public void Open()
		{
		}

		/// <summary>
		/// Only flushes, so the writer stays open for its owner.
		/// </summary>
		public void Close()
		{
			mk_Writer.Flush();
		}

		public void Flush()
		{
			mk_Writer.Flush();
		}

		public bool WriteStartDocument()
		{
			mk_Writer.WriteStartDocument();
			return true;
		}

		public bool WriteEndDocument()
		{
			mk_Writer.WriteEndDocument();
			return true;
		}

		public bool WriteStartElement(string as_Name)
		{
			mk_Writer.WriteStartElement(as_Name);
			return true;
		}

		public bool WriteEndElement()
		{
			mk_Writer.WriteEndElement();
			return true;
		}

		public bool WriteElement(string as_Name, object ak_Object)
		{
			if (ak_Object == null)
				return false;
			// The type converter gives culture-invariant text, so 1.5 is written as "1.5" under
			// any culture.
			mk_Writer.WriteElementString(as_Name, TypeDescriptor.GetConverter(ak_Object).ConvertToInvariantString(ak_Object));
			return true;
		}
	}
}
