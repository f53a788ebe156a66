using System;

namespace Dralevio.Configuration
{
	/// <summary>
	/// Marks a class that is read and written as a configuration element.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ConfigurationElementAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property stored as a child of its element; the name defaults to the property name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ConfigurationPropertyAttribute : Attribute
	{
		public ConfigurationPropertyAttribute()
		{
		}

		public ConfigurationPropertyAttribute(string as_Name)
		{
			Name = as_Name;
		}

		public string Name { get; private set; }
		public object DefaultValue { get; set; }
		public bool IsRequired { get; set; }
	}

	/// <summary>
	/// The property is a list whose items are child elements named ItemElement.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ConfigurationListAttribute : Attribute
	{
		public ConfigurationListAttribute(string as_ItemElement)
		{
			ItemElement = as_ItemElement;
		}

		public string ItemElement { get; private set; }
	}

	/// <summary>
	/// The property is a dictionary whose items are child elements named ItemElement, keyed by their KeyAttribute value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ConfigurationDictionaryAttribute : Attribute
	{
		public ConfigurationDictionaryAttribute(string as_ItemElement, string as_KeyAttribute)
		{
			ItemElement = as_ItemElement;
			KeyAttribute = as_KeyAttribute;
		}

		public string ItemElement { get; private set; }
		public string KeyAttribute { get; private set; }
	}
}
