// Stand-in for the host's document property elements (name, description and typed values).
namespace Elrovia.Framework.Library.WorkItemProperties
{
    public abstract class PropertyElementBase
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Value, DefaultValue and ParentValue, boxed.
        /// </summary>
        internal abstract object[] Values { get; }
    }

    public class PropertyElement<T> : PropertyElementBase
    {
        public PropertyElement(string name)
        {
            Name = name;
        }

        public PropertyElement(string name, string description, T value, T defaultValue, T parentValue)
        {
            Name = name;
            Description = description;
            Value = value;
            DefaultValue = defaultValue;
            ParentValue = parentValue;
        }

        public T Value { get; set; }

        public T DefaultValue { get; set; }

        public T ParentValue { get; set; }

        internal override object[] Values
        {
            get { return new object[] { Value, DefaultValue, ParentValue }; }
        }
    }
}
