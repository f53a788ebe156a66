/*
 * Maps the attributed properties of an object to and from a tree of named elements. Read positions
 * the reader on the configured element, and ReadElement then matches each child by name to a
 * property, a collection item or a dictionary key. It recurses through TryReadValue for types
 * marked as configuration elements. Write mirrors this through WriteContent and WriteValue. Each
 * read step leaves the reader just past the element it consumed, and the loops rely on that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Dralevio.Configuration.ReaderWriter
{
	/// <summary>
	/// Reads and writes an object through the Configuration* attributes on its properties.
	/// A property is a child element (named by the attribute, else by the property). A list or dictionary
	/// property holds its items as child elements named ItemElement, wrapped in an element of the
	/// property's name when the attribute names it, else directly in the parent element; a dictionary
	/// item carries its key as the child (or XML attribute) KeyAttribute.
	/// </summary>
	public class k_ConfigurationElementProcessor
	{
		/// <summary>
		/// Describes one attributed property: a set ItemElement marks a list or a dictionary, and a
		/// set KeyAttribute marks a dictionary.
		/// </summary>
		private sealed class k_Property
		{
			public PropertyInfo Info;
			public ConfigurationPropertyAttribute Attribute;
			public string Name;
			public string ItemElement;
			public string KeyAttribute;

			public bool IsCollection { get { return ItemElement != null; } }
			public bool IsInline { get { return IsCollection && Attribute.Name == null; } }
			public bool IsDictionary { get { return KeyAttribute != null; } }
			public Type Type { get { return Info.PropertyType; } }

			public Type ItemType
			{
				// An array uses its element type, a list uses its only type argument, and a
				// dictionary uses its second one, so Dictionary<string, int> gives int.
				get { return Type.IsArray ? Type.GetElementType() : Type.GetGenericArguments()[IsDictionary ? 1 : 0]; }
			}

			public object CreateCollection()
			{
				// Arrays are gathered in a List of the item type first, because arrays cannot
				// grow; ToValue then copies that list into an array.
				return Activator.CreateInstance(IsDictionary ? Type : typeof(List<>).MakeGenericType(ItemType));
			}

			public object ToValue(object ak_Collection)
			{
				if (!Type.IsArray)
					return ak_Collection;
				var lk_List = (IList)ak_Collection;
				var lk_Array = Array.CreateInstance(ItemType, lk_List.Count);
				lk_List.CopyTo(lk_Array, 0);
				return lk_Array;
			}
		}

		private readonly Type mk_Type;
		private readonly string ms_ElementName;

		/// <param name="ak_Type">Type of the objects read and written.</param>
		/// <param name="as_ElementName">Element the object is read from and written as; null for the element the reader
		/// stands on after Open, and for writing only the content.</param>
		public k_ConfigurationElementProcessor(Type ak_Type, string as_ElementName)
		{
			mk_Type = ak_Type;
			ms_ElementName = as_ElementName;
		}

		private static List<k_Property> GetProperties(Type ak_Type)
		{
			var lk_Result = new List<k_Property>();
			foreach (PropertyInfo lk_Info in ak_Type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				var lk_Attribute = lk_Info.GetCustomAttribute<ConfigurationPropertyAttribute>();
				if (lk_Attribute == null)
					continue;
				var lk_List = lk_Info.GetCustomAttribute<ConfigurationListAttribute>();
				var lk_Dictionary = lk_Info.GetCustomAttribute<ConfigurationDictionaryAttribute>();
				// Only public instance properties that carry ConfigurationPropertyAttribute take
				// part; when both a list and a dictionary attribute are present, the dictionary
				// attribute wins.
				lk_Result.Add(new k_Property
				{
					Info = lk_Info,
					Attribute = lk_Attribute,
					Name = lk_Attribute.Name ?? lk_Info.Name,
					ItemElement = lk_Dictionary != null ? lk_Dictionary.ItemElement : lk_List != null ? lk_List.ItemElement : null,
					KeyAttribute = lk_Dictionary != null ? lk_Dictionary.KeyAttribute : null,
				});
			}
			return lk_Result;
		}

		private static bool IsElementType(Type ak_Type)
		{
			return ak_Type.IsDefined(typeof(ConfigurationElementAttribute), false);
		}

		#region Read

		public void Read(object ak_Target, IConfigurationElementReader ak_Reader)
		{
			ak_Reader.Open();
			try
			{
				object lk_Key = null;
				// With no element name, the reader stays where Open left it; if the named element
				// is absent, the target is left untouched and no defaults are applied.
				if (ms_ElementName == null || ak_Reader.MoveTo(ms_ElementName))
					ReadElement(mk_Type, ak_Target, ak_Reader, null, null, ref lk_Key);
			}
			finally
			{
				ak_Reader.Close();
			}
		}

		/// <summary>
		/// Reads the element the reader stands on into ak_Target and steps past its end.
		/// </summary>
		private static void ReadElement(Type ak_Type, object ak_Target, IConfigurationElementReader ak_Reader,
			string as_KeyName, Type ak_KeyType, ref object ak_Key)
		{
			var lk_Properties = GetProperties(ak_Type);
			var lk_Required = new HashSet<string>(lk_Properties.Where(ak_Prop => ak_Prop.Attribute.IsRequired).Select(ak_Prop => ak_Prop.Name));
			var lk_InlineCollections = new Dictionary<k_Property, object>();
			// Defaults are set before reading, so a value present in the input overrides them;
			// each default must be convertible to the property type through Convert.ChangeType.
			foreach (var lk_Property in lk_Properties.Where(ak_Prop => ak_Prop.Attribute.DefaultValue != null))
				lk_Property.Info.SetValue(ak_Target, Convert.ChangeType(lk_Property.Attribute.DefaultValue, lk_Property.Type));

			// Steps from the element's start into its first child, or onto its end node when it
			// has no children, which ends the loop at once.
			ak_Reader.MoveToNext();
			while (ak_Reader.Type == e_ConfigurationNodeType.StartElement)
			{
				string ls_Name = ak_Reader.Name;
				k_Property lk_Property;
				object lk_Value;
				// Inside a dictionary item, the child named like the key attribute holds the key
				// rather than a property; if it cannot be read as the key type, it is skipped.
				if (ls_Name == as_KeyName)
				{
					if (!ak_Reader.TryReadValue(ak_KeyType, ref ak_Key))
						ak_Reader.Skip();
				}
				else if ((lk_Property = lk_Properties.FirstOrDefault(ak_Prop => !ak_Prop.IsInline && ak_Prop.Name == ls_Name)) != null)
				{
					if (lk_Property.IsCollection)
					{
						lk_Value = lk_Property.CreateCollection();
						// Steps into the wrapper element; children not named ItemElement are
						// skipped, and the MoveToNext after the loop steps past the wrapper's end.
						ak_Reader.MoveToNext();
						while (ak_Reader.Type == e_ConfigurationNodeType.StartElement)
						{
							if (ak_Reader.Name == lk_Property.ItemElement)
								ReadItem(lk_Property, lk_Value, ak_Reader);
							else
								ak_Reader.Skip();
						}
						ak_Reader.MoveToNext();
						// A new collection is built each time the wrapper appears, so a repeated
						// wrapper keeps only the items of the last one.
						lk_Property.Info.SetValue(ak_Target, lk_Property.ToValue(lk_Value));
						lk_Required.Remove(ls_Name);
					}
					else if (TryReadValue(lk_Property.Type, ak_Reader, null, null, ref ak_Key, out lk_Value))
					{
						// Only a successful read sets the property and clears its required mark; a
						// failed read was skipped and leaves the default in place.
						lk_Property.Info.SetValue(ak_Target, lk_Value);
						lk_Required.Remove(ls_Name);
					}
				}
				else if ((lk_Property = lk_Properties.FirstOrDefault(ak_Prop => ak_Prop.IsInline && ak_Prop.ItemElement == ls_Name)) != null)
				{
					// Inline items can be mixed with other children, so they are collected into
					// one collection per property and assigned only after the loop.
					if (!lk_InlineCollections.TryGetValue(lk_Property, out lk_Value))
						lk_InlineCollections.Add(lk_Property, lk_Value = lk_Property.CreateCollection());
					ReadItem(lk_Property, lk_Value, ak_Reader);
					lk_Required.Remove(lk_Property.Name);
				}
				else
				{
					ak_Reader.Skip();
				}
			}
			// Steps past this element's end node, so the caller's loop continues with the next
			// sibling.
			ak_Reader.MoveToNext();

			foreach (var lk_Pair in lk_InlineCollections)
				lk_Pair.Key.Info.SetValue(ak_Target, lk_Pair.Key.ToValue(lk_Pair.Value));
			if (lk_Required.Count != 0)
				throw new ConfigurationErrorsException("Missing required configuration property '" + lk_Required.First() + "' of " + ak_Type.Name);
		}

		private static void ReadItem(k_Property ak_Property, object ak_Collection, IConfigurationElementReader ak_Reader)
		{
			object lk_Key = null;
			object lk_Item;
			Type lk_KeyType = ak_Property.IsDictionary ? ak_Property.Type.GetGenericArguments()[0] : null;
			if (!TryReadValue(ak_Property.ItemType, ak_Reader, ak_Property.KeyAttribute, lk_KeyType, ref lk_Key, out lk_Item))
				return;
			if (ak_Property.IsDictionary)
				((IDictionary)ak_Collection)[lk_Key] = lk_Item;
			else
				((IList)ak_Collection).Add(lk_Item);
		}

		private static bool TryReadValue(Type ak_Type, IConfigurationElementReader ak_Reader,
			string as_KeyName, Type ak_KeyType, ref object ak_Key, out object ak_Value)
		{
			// Element types are created with their parameterless constructor and read property by
			// property; any other type is converted from the leaf's text by the reader.
			if (IsElementType(ak_Type))
			{
				ak_Value = Activator.CreateInstance(ak_Type);
				ReadElement(ak_Type, ak_Value, ak_Reader, as_KeyName, ak_KeyType, ref ak_Key);
				return true;
			}
			ak_Value = null;
			if (ak_Reader.TryReadValue(ak_Type, ref ak_Value))
				return true;
			ak_Reader.Skip();
			return false;
		}

		#endregion

		#region Write

		public void Write(object ak_Source, IConfigurationElementWriter ak_Writer)
		{
			ak_Writer.Open();
			try
			{
				if (ms_ElementName != null)
					ak_Writer.WriteStartElement(ms_ElementName);
				WriteContent(mk_Type, ak_Source, ak_Writer, null, null);
				if (ms_ElementName != null)
					ak_Writer.WriteEndElement();
				ak_Writer.Flush();
			}
			finally
			{
				ak_Writer.Close();
			}
		}

		private static void WriteContent(Type ak_Type, object ak_Source, IConfigurationElementWriter ak_Writer, string as_KeyName, object ak_Key)
		{
			// For a dictionary item, the key is written first as a child named KeyAttribute, and
			// ReadElement recognizes it by that name.
			if (as_KeyName != null)
				ak_Writer.WriteElement(as_KeyName, ak_Key);
			foreach (var lk_Property in GetProperties(ak_Type))
			{
				object lk_Value = lk_Property.Info.GetValue(ak_Source);
				// Null properties are left out, so reading them back leaves their default.
				if (lk_Value == null)
					continue;
				if (!lk_Property.IsCollection)
				{
					WriteValue(lk_Property.Type, lk_Value, lk_Property.Name, ak_Writer, null, null);
					continue;
				}
				if (!lk_Property.IsInline)
					ak_Writer.WriteStartElement(lk_Property.Name);
				if (lk_Property.IsDictionary)
					foreach (DictionaryEntry lr_Entry in (IDictionary)lk_Value)
						WriteValue(lk_Property.ItemType, lr_Entry.Value, lk_Property.ItemElement, ak_Writer, lk_Property.KeyAttribute, lr_Entry.Key);
				else
					foreach (object lk_Item in (IEnumerable)lk_Value)
						WriteValue(lk_Property.ItemType, lk_Item, lk_Property.ItemElement, ak_Writer, null, null);
				if (!lk_Property.IsInline)
					ak_Writer.WriteEndElement();
			}
		}

		private static void WriteValue(Type ak_Type, object ak_Value, string as_Name, IConfigurationElementWriter ak_Writer, string as_KeyName, object ak_Key)
		{
			// A value of a non-element type becomes a single leaf element; an element type opens
			// its own element and recurses into its properties.
			if (!IsElementType(ak_Type))
			{
				ak_Writer.WriteElement(as_Name, ak_Value);
				return;
			}
			ak_Writer.WriteStartElement(as_Name);
			WriteContent(ak_Type, ak_Value, ak_Writer, as_KeyName, ak_Key);
			ak_Writer.WriteEndElement();
		}

		#endregion
	}
}
