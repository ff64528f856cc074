// Stand-in for the host's service that loads a document's serialised properties, and the serializer service.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Elrovia.Framework.Library.WorkItemProperties
{
    public class PropertyLoaderService
    {
        private readonly string _Folder;

        /// <summary>
        /// A store that keeps each document's properties as a file "{key}.xml" in folder.
        /// </summary>
        internal PropertyLoaderService(string folder)
        {
            _Folder = folder;
        }

        /// <summary>
        /// The document's serialised properties, or null.
        /// </summary>
        public string GetPropertyString(int documentId)
        {
            return Load(documentId.ToString(CultureInfo.InvariantCulture));
        }

        internal string Load(string key)
        {
            string file = Path.Combine(_Folder, key + ".xml");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        internal void Save(string key, string xml)
        {
            Directory.CreateDirectory(_Folder);
            File.WriteAllText(Path.Combine(_Folder, key + ".xml"), xml);
        }
    }

    public interface IPropertySerializer
    {
    }

    /// <summary>
    /// Writes properties as &lt;Properties&gt;&lt;Property name="…" value="…"/&gt;…, the form PropertyContainer.Populate reads.
    /// </summary>
    internal class XmlPropertySerializer : IPropertySerializer
    {
        internal string Serialize(PropertyList properties)
        {
            return new XElement("Properties", properties.Select(p => new XElement("Property", new XAttribute("name", p.Name),
                new XAttribute("value", System.Convert.ToString(p.Values[0], CultureInfo.InvariantCulture) ?? string.Empty)))).ToString();
        }
    }
}
