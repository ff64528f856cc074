// Stand-in for the host's list grid (the host program is not here): a control over Windows Forms' own DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Basis.Windows.Forms.Commands;
using SWF = System.Windows.Forms;

namespace Basis.Windows.Forms.Browser
{
    /// <summary>
    /// Binds a DataGridSourceHierarchical as rows with one band per hierarchy level. Setting DataSource
    /// builds Rows at once; the inner grid is filled only once the control has a window handle. As a bound grid,
    /// it shows the bound objects' current values, and applies its appearance rules to them, whenever a row is drawn.
    /// </summary>
    public class DataGridView : Control
    {
        private readonly InnerGrid _Grid = new InnerGrid
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            VirtualMode = true
        };

        private readonly TextBox _Filter = new TextBox { Name = "Filter", Dock = DockStyle.Fill };
        private readonly Panel _FilterBar = new Panel { Dock = DockStyle.Top, Height = 22, Visible = false };

        private static readonly Image NoImage = new Bitmap(1, 1);

        private DataGridSourceHierarchical _DataSource;
        private List<BandObject> _Bands = new List<BandObject>();
        private DataGridRow _ActiveRow;
        private List<DataGridRow> _Selected = new List<DataGridRow>();
        private string _DefaultLayout;
        private bool _Sync;

        public DataGridView()
        {
            _Grid.Owner = this;
            Controls.Add(_Grid);
            _FilterBar.Controls.Add(_Filter);
            _FilterBar.Controls.Add(new SWF.Label { Text = "Filter:", Dock = DockStyle.Left, Width = 40, TextAlign = ContentAlignment.MiddleLeft });
            Controls.Add(_FilterBar);
            _Filter.TextChanged += (s, e) =>
            {
                ApplyFilter();
                RefreshBindings();
                if (_ActiveRow != null && !VisibleRows(Rows).Contains(_ActiveRow))
                {
                    ActiveRow = VisibleRows(Rows).FirstOrDefault();
                }
            };
            Rows = new DataGridRowList(new List<DataGridRow>());
            DefaultCommands = new CommandCollection(
                new DefaultCommand("Configuration", "Ansicht konfigurieren", Configure),
                new DefaultCommand("ResetConfiguration", "Standardansicht", () => CurrentViewStream = _DefaultLayout),
                new DefaultCommand("Export", "Exportieren", Export));

            _Grid.CurrentCellChanged += (s, e) =>
            {
                var row = _Grid.CurrentRow?.Tag as DataGridRow;
                if (!_Sync && row != _ActiveRow)
                {
                    _ActiveRow = row;
                    ActiveRowChanged?.Invoke(this, EventArgs.Empty);
                }
            };
            _Grid.SelectionChanged += (s, e) =>
            {
                if (!_Sync)
                {
                    _Selected = _Grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(g => g.Index).Select(g => (DataGridRow)g.Tag).ToList();
                    AfterRowSelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            };
            _Grid.CellValueNeeded += (s, e) => e.Value = CellValue(_Grid.Rows[e.RowIndex], _Grid.Columns[e.ColumnIndex]);
            _Grid.RowPrePaint += (s, e) => ApplyRules(new[] { _Grid.Rows[e.RowIndex] });
            _Grid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                {
                    RowDoubleClick?.Invoke(this, new DataGridRowEventArgs((DataGridRow)_Grid.Rows[e.RowIndex].Tag));
                }
            };
            _Grid.ColumnWidthChanged += (s, e) =>
            {
                if (!_Sync && _Bands.Count > 0 && _Bands[0].Columns.Contains(e.Column.Name))
                {
                    _Bands[0].Columns[e.Column.Name].Width = e.Column.Width;
                }
            };
        }

        public event EventHandler<InitializeLayoutEventArgs> InitializeLayout;

        public event EventHandler ActiveRowChanged;

        public event EventHandler AfterRowSelectionChanged;

        public event EventHandler<DataGridRowEventArgs> RowDoubleClick;

        public bool MultiSelect
        {
            get { return _Grid.MultiSelect; }
            set { _Grid.MultiSelect = value; }
        }

        public bool ShowBorder
        {
            get { return _Grid.BorderStyle != BorderStyle.None; }
            set { _Grid.BorderStyle = value ? BorderStyle.FixedSingle : BorderStyle.None; }
        }

        /// <summary>
        /// The group-by box is not shown yet.
        /// </summary>
        public bool ShowGroupBox { get; set; }

        public CommandCollection DefaultCommands { get; }

        public DataGridRowList Rows { get; private set; }

        public DataGridSelectedRowsList SelectedRows
        {
            get { return new DataGridSelectedRowsList(_Selected); }
        }

        /// <summary>
        /// Setting the active row also makes it the only selected row.
        /// </summary>
        public DataGridRow ActiveRow
        {
            get { return _ActiveRow; }
            set
            {
                if (value == _ActiveRow)
                {
                    return;
                }
                _ActiveRow = value;
                _Selected = value == null ? new List<DataGridRow>() : new List<DataGridRow> { value };
                SyncGrid();
                ActiveRowChanged?.Invoke(this, EventArgs.Empty);
                AfterRowSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DataGridSourceHierarchical DataSource
        {
            get { return _DataSource; }
            set
            {
                _DataSource = value;
                Build();
            }
        }

        /// <summary>
        /// The column layout, a line "band;key;visible;width" per column.
        /// </summary>
        public string CurrentViewStream
        {
            get { return string.Join("\n", _Bands.SelectMany((b, i) => b.Columns.Select(c => $"{i};{c.Key};{(c.Visible ? 1 : 0)};{c.Width}"))); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (_DefaultLayout == null)
                {
                    _DefaultLayout = CurrentViewStream;
                }
                foreach (string[] part in value.Split('\n').Select(l => l.Trim().Split(';')))
                {
                    if (part.Length == 4 && int.TryParse(part[0], out int band) && band < _Bands.Count
                        && _Bands[band].Columns.Contains(part[1]) && int.TryParse(part[3], out int width))
                    {
                        _Bands[band].Columns[part[1]].Visible = part[2] == "1";
                        _Bands[band].Columns[part[1]].Width = width;
                    }
                }
                RefreshBindings();
            }
        }

        /// <summary>
        /// Refills the inner grid from the bound objects.
        /// </summary>
        public void RefreshBindings()
        {
            if (!IsHandleCreated)
            {
                return;
            }
            Quietly(FillGrid);
            SyncGrid();
        }

        public void RefreshAppearanceRules()
        {
            if (IsHandleCreated)
            {
                ApplyRules(_Grid.Rows.Cast<DataGridViewRow>());
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RefreshBindings();
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            _Grid.ContextMenuStrip = ContextMenuStrip;
        }

        private void Build()
        {
            object oldActive = _ActiveRow?.ListObject;
            int oldSelected = _Selected.Count;
            IList list = _DataSource?.GetData();

            // One band per level, as long as the items have a HistoryObjects list.
            _Bands = new List<BandObject>();
            Type type = list == null ? null : ItemType(list.GetType()) ?? (list.Count > 0 ? list[0]?.GetType() : null);
            for (int i = 0; type != null && i < _DataSource.BandCount; i++)
            {
                var band = new BandObject(type);
                _Bands.Add(band);
                band.ChildProperty = type.GetProperty("HistoryObjects");
                type = band.ChildProperty != null && typeof(IList).IsAssignableFrom(band.ChildProperty.PropertyType) ? ItemType(band.ChildProperty.PropertyType) : null;
            }
            Rows = new DataGridRowList(list == null ? new List<DataGridRow>() : CreateRows(list, 0));

            // Active and selected rows follow their objects into the new rows.
            List<DataGridRow> all = VisibleRows(Rows).ToList();
            _ActiveRow = all.FirstOrDefault(r => oldActive != null && r.ListObject == oldActive);
            _Selected = all.Where(r => _Selected.Any(o => o.ListObject == r.ListObject)).ToList();

            _DefaultLayout = null;
            if (_Bands.Count > 0)
            {
                InitializeLayout?.Invoke(this, new InitializeLayoutEventArgs(_Bands));
            }
            if (_DefaultLayout == null)
            {
                _DefaultLayout = CurrentViewStream;
            }
            ApplyFilter();
            RefreshBindings();

            if (oldActive != _ActiveRow?.ListObject)
            {
                ActiveRowChanged?.Invoke(this, EventArgs.Empty);
            }
            if (oldSelected != _Selected.Count)
            {
                AfterRowSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private List<DataGridRow> CreateRows(IList list, int level)
        {
            var rows = new List<DataGridRow>();
            foreach (object item in list)
            {
                var row = new DataGridRow(_Bands[level], item);
                if (level + 1 < _Bands.Count && _Bands[level].ChildProperty.GetValue(item) is IList children)
                {
                    row.ChildBands.Add(new DataGridBand(new DataGridRowList(CreateRows(children, level + 1))));
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// The item type of a typed list (its int indexer or array element), else null.
        /// </summary>
        private static Type ItemType(Type listType)
        {
            Type type = listType.IsArray ? listType.GetElementType() : listType.GetProperties()
                .Where(p => p.Name == "Item" && p.GetIndexParameters().Length == 1 && p.GetIndexParameters()[0].ParameterType == typeof(int))
                .Select(p => p.PropertyType).FirstOrDefault();
            return type == typeof(object) ? null : type;
        }

        /// <summary>
        /// Rows not filtered out, each followed by its child rows.
        /// </summary>
        private static IEnumerable<DataGridRow> VisibleRows(IEnumerable<DataGridRow> rows)
        {
            return rows.Where(r => r.IsDataRow && !r.IsFilteredOut)
                .SelectMany(r => new[] { r }.Concat(r.ChildBands.SelectMany(b => VisibleRows(b.Rows))));
        }

        /// <summary>
        /// Columns of band 0 as set by InitializeLayout; a grid row per visible row.
        /// </summary>
        private void FillGrid()
        {
            _Grid.Rows.Clear();
            _Grid.Columns.Clear();
            if (_Bands.Count == 0)
            {
                return;
            }
            foreach (BandColumn column in _Bands[0].Columns)
            {
                bool image = typeof(Image).IsAssignableFrom(column.Property.PropertyType);
                DataGridViewColumn gridColumn = image ? new DataGridViewImageColumn() : (DataGridViewColumn)new DataGridViewTextBoxColumn();
                gridColumn.Name = column.Key;
                gridColumn.HeaderText = column.Caption;
                gridColumn.Visible = column.Shown;
                gridColumn.DefaultCellStyle.Alignment = column.Alignment == HorizontalAlignment.Right ? DataGridViewContentAlignment.MiddleRight
                    : column.Alignment == HorizontalAlignment.Center ? DataGridViewContentAlignment.MiddleCenter : DataGridViewContentAlignment.MiddleLeft;
                if (column.Width > 0)
                {
                    gridColumn.Width = column.Width;
                }
                _Grid.Columns.Add(gridColumn);
            }
            _Grid.ColumnHeadersVisible = _Bands[0].ShowColumnHeaders;
            _FilterBar.Visible = _Bands[0].ShowFilterRow;
            foreach (DataGridRow row in VisibleRows(Rows))
            {
                _Grid.Rows[_Grid.Rows.Add()].Tag = row;
            }
            ApplyRules(_Grid.Rows.Cast<DataGridViewRow>());
        }

        /// <summary>
        /// The current value of a shown column's cell; a history row is indented under its parent.
        /// </summary>
        private object CellValue(DataGridViewRow gridRow, DataGridViewColumn gridColumn)
        {
            if (!(gridRow.Tag is DataGridRow row) || !gridColumn.Visible || !row.Cells.TryGetValue(gridColumn.Name, out DataGridRowCell cell))
            {
                return null;
            }
            if (gridColumn is DataGridViewImageColumn)
            {
                return cell.Value ?? NoImage;
            }
            return row.Band != _Bands[0] && gridColumn == _Grid.Columns.Cast<DataGridViewColumn>().First(c => c.Visible) ? "    " + cell.Text : cell.Text;
        }

        /// <summary>
        /// Colours rows and cells by the rules of each row's band; a rule that fails leaves its row unstyled.
        /// </summary>
        private void ApplyRules(IEnumerable<DataGridViewRow> gridRows)
        {
            foreach (DataGridViewRow gridRow in gridRows)
            {
                var row = (DataGridRow)gridRow.Tag;
                gridRow.DefaultCellStyle = null;
                foreach (DataGridViewCell gridCell in gridRow.Cells)
                {
                    gridCell.Style = null;
                }
                foreach (IAppearanceRule rule in row.Band.AppearanceRules)
                {
                    bool meets;
                    try
                    {
                        meets = rule.MeetsCriteria(row);
                    }
                    catch (Exception)
                    {
                        meets = false;
                    }
                    DataGridViewCellStyle style = rule.Objective == AppearanceObjective.Row ? gridRow.DefaultCellStyle
                        : _Grid.Columns.Contains(rule.ObjectiveCellKey) ? gridRow.Cells[rule.ObjectiveCellKey].Style : null;
                    if (meets && style != null)
                    {
                        style.BackColor = rule.BackColor.HasValue ? Opaque(rule.BackColor.Value) : style.BackColor;
                        style.ForeColor = rule.ForeColor ?? style.ForeColor;
                    }
                }
            }
        }

        /// <summary>
        /// A translucent colour laid over white.
        /// </summary>
        private static Color Opaque(Color color)
        {
            Func<int, int> blend = c => (c * color.A + 255 * (255 - color.A)) / 255;
            return Color.FromArgb(blend(color.R), blend(color.G), blend(color.B));
        }

        /// <summary>
        /// Shows the active and selected rows in the inner grid.
        /// </summary>
        private void SyncGrid()
        {
            if (!IsHandleCreated)
            {
                return;
            }
            Quietly(() =>
            {
                DataGridViewRow active = _Grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(g => g.Tag == _ActiveRow);
                _Grid.CurrentCell = active?.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                foreach (DataGridViewRow gridRow in _Grid.Rows)
                {
                    gridRow.Selected = _Selected.Contains((DataGridRow)gridRow.Tag);
                }
            });
        }

        /// <summary>
        /// Rows of a band with a filter row are filtered out when none of their shown cells contains the filter text.
        /// </summary>
        private void ApplyFilter()
        {
            string filter = _Filter.Text.Trim();
            foreach (DataGridRow row in Rows)
            {
                row.IsFilteredOut = filter.Length > 0 && row.Band.ShowFilterRow
                    && !row.Band.Columns.Any(c => c.Shown && (row.Cells[c.Key].Text ?? string.Empty).IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }
        }

        /// <summary>
        /// The column dialog: which of the first band's columns are shown.
        /// </summary>
        private void Configure()
        {
            List<BandColumn> columns = _Bands.Count == 0 ? new List<BandColumn>() : _Bands[0].Columns.Where(c => !c.Hidden).ToList();
            using (var form = new Form { Text = "Ansicht konfigurieren", Size = new Size(320, 420), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false })
            {
                var list = new CheckedListBox { Name = "Spalten", Dock = DockStyle.Fill, CheckOnClick = true };
                columns.ForEach(c => list.Items.Add(c.Caption, c.Visible));
                var ok = new Button { Text = "OK", DialogResult = SWF.DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog(FindForm()) != SWF.DialogResult.OK)
                {
                    return;
                }
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].Visible = list.GetItemChecked(i);
                }
                RefreshBindings();
            }
        }

        /// <summary>
        /// A double click on the row, as the user's (its first click makes it the active row).
        /// </summary>
        internal void DoubleClickRow(DataGridRow row)
        {
            ActiveRow = row;
            _Grid.DoubleClick(_Grid.Rows.Cast<DataGridViewRow>().First(g => g.Tag == row).Index);
        }

        /// <summary>
        /// Makes the first row the active one and selects the others too, as Ctrl+clicks do.
        /// </summary>
        internal void SelectRows(DataGridRow[] rows)
        {
            ActiveRow = rows[0];
            foreach (DataGridViewRow gridRow in _Grid.Rows)
            {
                gridRow.Selected = rows.Contains((DataGridRow)gridRow.Tag);
            }
        }

        /// <summary>
        /// Writes the visible rows' shown columns as tab-separated text to a file the user picks.
        /// </summary>
        private void Export()
        {
            using (var dialog = new SaveFileDialog { Filter = "Text (*.txt)|*.txt|Alle Dateien (*.*)|*.*", FileName = "Export.txt" })
            {
                if (dialog.ShowDialog(FindForm()) != SWF.DialogResult.OK)
                {
                    return;
                }
                List<BandColumn> columns = _Bands.Count == 0 ? new List<BandColumn>() : _Bands[0].Columns.Where(c => c.Shown).ToList();
                Func<string, string> clean = s => s.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
                var text = new StringBuilder();
                text.AppendLine(string.Join("\t", columns.Select(c => clean(c.Caption))));
                foreach (DataGridRow row in VisibleRows(Rows))
                {
                    text.AppendLine(string.Join("\t", columns.Select(c => row.Cells.TryGetValue(c.Key, out DataGridRowCell cell) ? clean(cell.Text) : string.Empty)));
                }
                File.WriteAllText(dialog.FileName, text.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Runs an inner grid step whose own current-cell and selection changes are not the user's.
        /// </summary>
        private void Quietly(Action action)
        {
            bool sync = _Sync;
            _Sync = true;
            try
            {
                action();
            }
            finally
            {
                _Sync = sync;
            }
        }

        /// <summary>
        /// Windows Forms' grid moves its current cell when it gets a handle or a binding context; the active and
        /// selected rows are shown again afterwards.
        /// </summary>
        private sealed class InnerGrid : SWF.DataGridView
        {
            internal DataGridView Owner;

            internal void DoubleClick(int rowIndex)
            {
                OnCellDoubleClick(new DataGridViewCellEventArgs(0, rowIndex));
            }

            protected override void OnHandleCreated(EventArgs e)
            {
                Owner.Quietly(() => base.OnHandleCreated(e));
                Owner.SyncGrid();
            }

            protected override void OnBindingContextChanged(EventArgs e)
            {
                Owner.Quietly(() => base.OnBindingContextChanged(e));
                Owner.SyncGrid();
            }

            protected override void Dispose(bool disposing)
            {
                Owner.Quietly(() => base.Dispose(disposing));
            }
        }
    }
}
