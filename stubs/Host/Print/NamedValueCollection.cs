// Stand-in for the host's print header values: a list of name/value pairs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elrovia.Print.Interfaces;

namespace Elrovia.Print
{
    public class NamedValueCollection : INamedValueCollection
    {
        private readonly List<NamedValue> _Values = new List<NamedValue>();

        public int Count => _Values.Count;

        /// <summary>
        /// The first value of this name, or null.
        /// </summary>
        public INamedValue this[string name] => _Values.FirstOrDefault(v => v.Name == name);

        public INamedValue this[int index] => _Values[index];

        public void Add(string name, string value)
        {
            _Values.Add(new NamedValue(name, value));
        }

        public IEnumerator<INamedValue> GetEnumerator()
        {
            return _Values.Cast<INamedValue>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NamedValue : INamedValue
    {
        public NamedValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public string GetFormattedValue()
        {
            return Value;
        }
    }
}
