// Stand-in for the host's document property container and property list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Elrovia.Framework.Library.WorkItemProperties
{
    public class PropertyContainer
    {
        public PropertyContainer(IPropertySerializer serializer, PropertyLoaderService loader)
        {
        }

        public PropertyList Properties { get; } = new PropertyList();

        public PropertyElement<T> GetProperty<T>(string name)
        {
            return Properties.GetProperty<T>(name);
        }

        /// <summary>
        /// Replaces the properties by those of a serialised document: every element
        /// &lt;Property name="…" value="…"/&gt; (under any root) becomes a text property.
        /// </summary>
        public void Populate(string xml)
        {
            Properties.Clear();
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }
            foreach (XElement element in XElement.Parse(xml).DescendantsAndSelf("Property"))
            {
                Properties.Add(new PropertyElement<string>((string)element.Attribute("name"), null, (string)element.Attribute("value"), null, null));
            }
        }
    }

    public class PropertyList : List<PropertyElementBase>
    {
        /// <summary>
        /// The property of this name, or null. A property stored with another type (e.g. text read
        /// from XML) is converted to T and the converted element takes its place.
        /// </summary>
        public PropertyElement<T> GetProperty<T>(string name)
        {
            int index = FindIndex(p => p.Name == name);
            if (index < 0)
            {
                return null;
            }
            if (this[index] is PropertyElement<T> typed)
            {
                return typed;
            }
            object[] values = this[index].Values;
            var converted = new PropertyElement<T>(name, this[index].Description, To<T>(values[0]), To<T>(values[1]), To<T>(values[2]));
            this[index] = converted;
            return converted;
        }

        private static T To<T>(object value)
        {
            if (value is T same)
            {
                return same;
            }
            if (value == null || value as string == string.Empty)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
