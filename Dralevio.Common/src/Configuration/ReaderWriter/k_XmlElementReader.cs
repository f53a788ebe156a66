/*
 * Reads a whole XML element into a flat list of start and end nodes and then walks that list by
 * index. Each start node keeps the index of its matching end node, so Skip and TryReadValue can
 * jump past an element in one step. Attributes are listed as leaf elements before the child
 * elements, and text is kept only on elements without child elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Dralevio.Configuration.ReaderWriter
{
	/// <summary>
	/// Reads the XML element the XmlReader stands on; attributes appear as leaf child elements.
	/// </summary>
	public class k_XmlElementReader : IConfigurationElementReader
	{
		private struct r_Node
		{
			public string Name;
			public string Text;
			public bool IsEnd;
			public int EndIndex;
		}

		private readonly XmlReader mk_Reader;
		private readonly List<r_Node> mk_Nodes = new List<r_Node>();
		private int mi_Index;

		public k_XmlElementReader(XmlReader ak_Reader)
		{
			mk_Reader = ak_Reader;
		}

		private void AddLeaf(string as_Name, string as_Text)
		{
			// A leaf's end node follows its start at once, so when the start is added at index 4,
			// its EndIndex is 5.
			mk_Nodes.Add(new r_Node { Name = as_Name, Text = as_Text, EndIndex = mk_Nodes.Count + 1 });
			mk_Nodes.Add(new r_Node { Name = as_Name, IsEnd = true });
		}

		private void AddElement(XElement ak_Element)
		{
			int li_Start = mk_Nodes.Count;
			string ls_Name = ak_Element.Name.LocalName;
			mk_Nodes.Add(new r_Node { Name = ls_Name, Text = ak_Element.HasElements ? null : ak_Element.Value });
			foreach (XAttribute lk_Attribute in ak_Element.Attributes().Where(ak_Attr => !ak_Attr.IsNamespaceDeclaration))
				AddLeaf(lk_Attribute.Name.LocalName, lk_Attribute.Value);
			foreach (XElement lk_Child in ak_Element.Elements())
				AddElement(lk_Child);
			mk_Nodes.Add(new r_Node { Name = ls_Name, IsEnd = true });
			// The end index is known only after the children are added, and r_Node is a struct, so
			// the start node is copied out, updated and written back.
			var lr_Start = mk_Nodes[li_Start];
			lr_Start.EndIndex = mk_Nodes.Count - 1;
			mk_Nodes[li_Start] = lr_Start;
		}

		public string Name
		{
			get { return mi_Index < mk_Nodes.Count ? mk_Nodes[mi_Index].Name : null; }
		}

		public e_ConfigurationNodeType Type
		{
			// Past the end of the list, Type reports EndElement, which stops the read loops.
			get { return mi_Index < mk_Nodes.Count && !mk_Nodes[mi_Index].IsEnd ? e_ConfigurationNodeType.StartElement : e_ConfigurationNodeType.EndElement; }
		}

		public void Open()
		{
			mk_Nodes.Clear();
			mk_Reader.MoveToContent();
			// MoveToContent skips leading whitespace and comments so that ReadFrom starts on the
			// element, which is then loaded whole.
			AddElement((XElement)XNode.ReadFrom(mk_Reader));
			Reset();
		}

		public bool Reset()
		{
			mi_Index = 0;
			return mk_Nodes.Count != 0;
		}

		public bool TryReadValue(Type ak_Type, ref object ak_Object)
		{
			if (Type != e_ConfigurationNodeType.StartElement)
				return false;
			try
			{
				ak_Object = TypeDescriptor.GetConverter(ak_Type).ConvertFromInvariantString(mk_Nodes[mi_Index].Text);
			}
			catch (Exception)
			{
				return false;
			}
			mi_Index = mk_Nodes[mi_Index].EndIndex + 1;
			return true;
		}

		public void Close()
		{
			mk_Nodes.Clear();
			mi_Index = 0;
		}

		public bool MoveTo(string as_SymbolicPath)
		{
			// Matches the first start node with this exact name anywhere in the tree, in document
			// order; the argument is not treated as a path.
			int li_Index = mk_Nodes.FindIndex(ar_Node => !ar_Node.IsEnd && ar_Node.Name == as_SymbolicPath);
			if (li_Index == -1)
				return false;
			mi_Index = li_Index;
			return true;
		}

		public bool MoveToNext()
		{
			if (mi_Index >= mk_Nodes.Count)
				return false;
			return ++mi_Index < mk_Nodes.Count;
		}

		public bool Skip()
		{
			if (Type != e_ConfigurationNodeType.StartElement)
				return MoveToNext();
			mi_Index = mk_Nodes[mi_Index].EndIndex + 1;
			return mi_Index < mk_Nodes.Count;
		}
	}
}
