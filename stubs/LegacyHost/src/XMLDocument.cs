/*
 * Stand-in for the MSXML DOM document of the legacy host's configuration (GarmeVanObject.Config.XMLDocument):
 * setProperty("SelectionNamespaces", ...), selectSingleNode(xpath) and getAttribute(name).
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace GarmeVan.LegacyHost
{
    public class XMLDocument
    {
        private readonly XmlDocument document = new XmlDocument();
        private readonly XmlNamespaceManager namespaces;

        public XMLDocument(string xml)
        {
            document.LoadXml(xml);
            namespaces = new XmlNamespaceManager(document.NameTable);
        }

        public void setProperty(string name, object value)
        {
            if (name == "SelectionNamespaces")
            {
                foreach (Match m in Regex.Matches((string)value, @"xmlns:(\w+)=['""]([^'""]*)['""]"))
                {
                    namespaces.AddNamespace(m.Groups[1].Value, m.Groups[2].Value);
                }
            }
        }

        public XMLNode selectSingleNode(string xpath)
        {
            // A node the XPath selects that is not an element, such as an attribute, gives null in
            // this stub, unlike MSXML, whose selectSingleNode returns any node type.
            var node = document.SelectSingleNode(xpath, namespaces) as XmlElement;
            return node == null ? null : new XMLNode(node);
        }
    }

    public class XMLNode
    {
        private readonly XmlElement element;

        public XMLNode(XmlElement element)
        {
            this.element = element;
        }

        public string getAttribute(string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }
    }
}
