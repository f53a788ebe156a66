/*
 * UI texts per id and locale, loaded from an XML file (assets/strings/app.xml) of this form:
 *
 *   <strings>
 *     <string id="ok">
 *       <text locale="en">OK</text>
 *       <text locale="de">OK</text>
 *     </string>
 *   </strings>
 *
 * GetString(id) gives the text for CurrentLocale (e.g. "de-DE"), else for its language ("de"),
 * else for "en"; null for an unknown id.
 */
using GarmeVan.Core.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GarmeVan.Core
{
    public class StringTable : IStringTable
    {
        private readonly Dictionary<string, Dictionary<string, string>> texts;

        private StringTable(Dictionary<string, Dictionary<string, string>> texts)
        {
            this.texts = texts;
        }

        public string CurrentLocale { get; set; }

        public static StringTable Load(string path)
        {
            return new StringTable(XDocument.Load(path).Root.Elements("string").ToDictionary(
                s => (string)s.Attribute("id"),
                s => s.Elements("text").ToDictionary(t => ((string)t.Attribute("locale")).ToLowerInvariant(), t => t.Value)));
        }

        public string GetString(string id)
        {
            if (!texts.TryGetValue(id, out var byLocale))
            {
                return null;
            }
            var locale = (CurrentLocale ?? "").ToLowerInvariant();
            if (byLocale.TryGetValue(locale, out var text) || byLocale.TryGetValue(locale.Split('-')[0], out text) || byLocale.TryGetValue("en", out text))
            {
                return text;
            }
            return null;
        }
    }
}
