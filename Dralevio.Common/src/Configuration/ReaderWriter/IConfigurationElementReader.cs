using System;

namespace Dralevio.Configuration.ReaderWriter
{
	public enum e_ConfigurationNodeType
	{
		StartElement,
		EndElement,
	}

	/// <summary>
	/// Forward reader over a tree of named elements. MoveToNext steps into an element or past its end,
	/// Skip steps over a whole element, TryReadValue reads a leaf element and steps past it.
	/// </summary>
	public interface IConfigurationElementReader
	{
		string Name { get; }
		e_ConfigurationNodeType Type { get; }
		void Open();
		bool Reset();
		bool TryReadValue(Type ak_Type, ref object ak_Object);
		void Close();
		bool MoveTo(string as_SymbolicPath);
		bool MoveToNext();
		bool Skip();
	}

	public interface IConfigurationElementWriter
	{
		void Open();
		void Close();
		void Flush();
		bool WriteStartDocument();
		bool WriteEndDocument();
		bool WriteStartElement(string as_Name);
		bool WriteEndElement();
		bool WriteElement(string as_Name, object ak_Object);
	}
}
