// Stand-in for the host grid's rows, cells and row lists (the host program is not here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Basis.Windows.Forms.Browser
{
    /// <summary>
    /// One bound object; its child bands hold the rows of its history list.
    /// </summary>
    public class DataGridRow
    {
        internal DataGridRow(BandObject band, object listObject)
        {
            Band = band;
            ListObject = listObject;
            Cells = band.Columns.ToDictionary(c => c.Key, c => new DataGridRowCell(listObject, c));
        }

        internal BandObject Band { get; }

        public object ListObject { get; }

        /// <summary>
        /// The cells, keyed by property name.
        /// </summary>
        public IReadOnlyDictionary<string, DataGridRowCell> Cells { get; }

        public bool IsDataRow
        {
            get { return true; }
        }

        public bool IsFilteredOut { get; internal set; }

        public IList<DataGridBand> ChildBands { get; } = new List<DataGridBand>();
    }

    /// <summary>
    /// A cell reads and writes the bound object's property.
    /// </summary>
    public class DataGridRowCell
    {
        private readonly object _Owner;
        private readonly BandColumn _Column;

        internal DataGridRowCell(object owner, BandColumn column)
        {
            _Owner = owner;
            _Column = column;
        }

        public object Value
        {
            get { return _Column.Property.GetValue(_Owner); }
            set { _Column.Property.SetValue(_Owner, value); }
        }

        /// <summary>
        /// The display text: drop-down text, else the formatted value.
        /// </summary>
        public string Text
        {
            get { return _Column.Display(Value); }
        }
    }

    public class DataGridBand
    {
        internal DataGridBand(DataGridRowList rows)
        {
            Rows = rows;
        }

        public DataGridRowList Rows { get; }
    }

    public class DataGridRowList : ReadOnlyCollection<DataGridRow>
    {
        internal DataGridRowList(IList<DataGridRow> rows) : base(rows)
        {
        }

        public int VisibleRowCount
        {
            get { return VisibleDataRows.Count; }
        }

        public IList<DataGridRow> VisibleDataRows
        {
            get { return this.Where(r => r.IsDataRow && !r.IsFilteredOut).ToList(); }
        }
    }

    public class DataGridSelectedRowsList : ReadOnlyCollection<DataGridRow>
    {
        internal DataGridSelectedRowsList(IList<DataGridRow> rows) : base(rows)
        {
        }
    }
}
