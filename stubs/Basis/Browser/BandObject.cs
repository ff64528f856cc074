// Stand-in for the host grid's bands and columns (the host program is not here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Basis.Windows.Forms.Browser
{
    /// <summary>
    /// The layout of one hierarchy level: a column per public property of the bound type.
    /// </summary>
    public class BandObject
    {
        internal BandObject(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length == 0 && !Columns.Contains(property.Name))
                {
                    Columns.Add(new BandColumn(property));
                }
            }
        }

        public string Name { get; set; }

        public bool ShowFilterRow { get; set; } = true;

        public bool ShowColumnHeaders { get; set; } = true;

        public BandColumnCollection Columns { get; } = new BandColumnCollection();

        public IList<IAppearanceRule> AppearanceRules { get; } = new List<IAppearanceRule>();

        /// <summary>
        /// The list property whose items are the rows of the next band.
        /// </summary>
        internal PropertyInfo ChildProperty { get; set; }
    }

    public class BandColumnCollection : KeyedCollection<string, BandColumn>
    {
        protected override string GetKeyForItem(BandColumn item)
        {
            return item.Key;
        }
    }

    public class BandColumn
    {
        internal BandColumn(PropertyInfo property)
        {
            Property = property;
        }

        internal PropertyInfo Property { get; }

        public string Key
        {
            get { return Property.Name; }
        }

        public ColumnDropDownExtension Extension { get; set; }

        /// <summary>
        /// Hidden columns are never shown; Visible is the user's choice.
        /// </summary>
        public bool Hidden { get; set; }

        public bool Visible { get; set; } = true;

        public string Text { get; set; }

        public string Format { get; set; }

        public HorizontalAlignment Alignment { get; set; }

        public int Width { get; set; }

        internal bool Shown
        {
            get { return Visible && !Hidden; }
        }

        internal string Caption
        {
            get { return Text ?? Key; }
        }

        internal string Display(object value)
        {
            string text = Extension?.GetText(value);
            if (text != null)
            {
                return text;
            }
            if (value is Image)
            {
                return string.Empty;
            }
            return value is IFormattable formattable && !string.IsNullOrEmpty(Format) ? formattable.ToString(Format, null) : Convert.ToString(value);
        }
    }

    /// <summary>
    /// Shows a value by the display member of the matching source item.
    /// </summary>
    public class ColumnDropDownExtension
    {
        private readonly IEnumerable _Source;
        private readonly string _ValueMember;
        private readonly string _DisplayMember;
        private Dictionary<object, string> _Texts;

        public ColumnDropDownExtension(IEnumerable source, string valueMember, string displayMember)
        {
            _Source = source;
            _ValueMember = valueMember;
            _DisplayMember = displayMember;
        }

        internal string GetText(object value)
        {
            if (_Texts == null)
            {
                _Texts = new Dictionary<object, string>();
                foreach (object item in _Source)
                {
                    object key = item.GetType().GetProperty(_ValueMember).GetValue(item);
                    if (key != null && !_Texts.ContainsKey(key))
                    {
                        _Texts.Add(key, Convert.ToString(item.GetType().GetProperty(_DisplayMember).GetValue(item)));
                    }
                }
            }
            return value != null && _Texts.TryGetValue(value, out string text) ? text : null;
        }
    }
}
