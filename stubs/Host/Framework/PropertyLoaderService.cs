// Stand-in for the host's service that loads a document's serialised properties, and the serializer service.
using System.Collections.Generic;

namespace Elrovia.Framework.Library.WorkItemProperties
{
    public class PropertyLoaderService
    {
        /// <summary>
        /// Serialised properties by document id (filled by the host's start code).
        /// </summary>
        public Dictionary<int, string> PropertyStrings { get; } = new Dictionary<int, string>();

        /// <summary>
        /// The document's serialised properties, or null.
        /// </summary>
        public string GetPropertyString(int documentId)
        {
            return PropertyStrings.TryGetValue(documentId, out string xml) ? xml : null;
        }
    }

    public interface IPropertySerializer
    {
    }
}
