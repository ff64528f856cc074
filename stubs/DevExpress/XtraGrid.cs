// Stand-in for a UI suite's grid (the suite is not here): a Windows Forms DataGridView inside.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    public class GridControl : Control, ISupportInitialize
    {
        public GridControl()
        {
            Controls.Add(Grid);
        }

        internal DataGridView Grid { get; } = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false
        };

        /// <summary>
        /// Only stored in this stub, unlike DevExpress, where assigning MainView binds that view to
        /// the grid.
        /// </summary>
        public BaseView MainView { get; set; }

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        /// <summary>The bound list; a BindingSource's Current follows the focused row.</summary>
        public object DataSource
        {
            get { return Grid.DataSource; }
            set { Grid.DataSource = value; }
        }

        /// <summary>
        /// The control's BeginInit and EndInit do nothing in this stub, unlike DevExpress, which
        /// holds back grid updates between them.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView
    {
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView : BaseView, ISupportInitialize
    {
        private GridControl _gridControl;

        public List<GridColumn> Columns { get; } = new List<GridColumn>();

        public string Name { get; set; }

        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();

        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();

        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        public event EventHandler DoubleClick;

        public GridControl GridControl
        {
            get { return _gridControl; }
            set
            {
                _gridControl = value;
                value.Grid.DoubleClick += (sender, e) => DoubleClick?.Invoke(this, e);
            }
        }

        public void BeginInit()
        {
        }

        /// <summary>Puts the columns and options into the grid.</summary>
        public void EndInit()
        {
            // Columns reach the grid only here, so later column changes are not shown, unlike
            // DevExpress. Visible and VisibleIndex stay independent here, whereas DevExpress hides
            // a column whose VisibleIndex is -1.
            DataGridView grid = GridControl.Grid;
            grid.Columns.Clear();
            foreach (GridColumn column in Columns.OrderBy(c => c.VisibleIndex))
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column.Name, HeaderText = column.Caption, DataPropertyName = column.FieldName, Visible = column.Visible });
            }
            grid.ReadOnly = !OptionsBehavior.Editable;
            grid.AllowUserToOrderColumns = OptionsCustomization.AllowColumnMoving;
        }
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
    }

    /// <summary>The group panel is not shown by the stand-in grid in any case.</summary>
    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
    }
}
