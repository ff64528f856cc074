/*
 * WinForms user control that shows orders in one grid and hands that grid to its presenter through
 * IElsterView. Grid events, rows, selection, the active row, the saved layout stream and the
 * context menu are all forwarded to dgvData. The Model setter binds the grid, fills the context
 * menu with the grid's default commands and activates the first visible row. Rebind refreshes that
 * binding later, and Invoke and BeginInvoke let callers on other threads run code on the UI
 * thread. The form is shown through the Shown event.
 */
using System;
using System.Windows.Forms;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Interfaces;
using Elrovia.Framework.Library.Commands;
using Elrovia.Kernel.Views;
using Microsoft.Practices.ObjectBuilder;
using Basis.Windows.Forms.Browser;
using System.Collections.Generic;


namespace Elrovia.Elster.Versendeliste.ElsterView
{
    public partial class ElsterView: ElroviaView, IElsterView
    {
        IElsterModel _Model;
        
        ToolCommandCollection _ContextCommands;


        ElsterListPresenter _ViewPresenter;

        /// <summary>
        /// Subscribing here attaches the handler directly to the grid's event, so the view itself
        /// never raises these events.
        /// </summary>
        public event EventHandler<InitializeLayoutEventArgs> InitializeLayout
        {
            add { dgvData.InitializeLayout += value; }
            remove { dgvData.InitializeLayout -= value; }
        }

        public event EventHandler ActiveRowChanged
        {
            add{ dgvData.ActiveRowChanged += value; }
            remove{ dgvData.ActiveRowChanged -= value; }
        }

        public event EventHandler SelectedRowsChanged
        {
            add { dgvData.AfterRowSelectionChanged += value; }
            remove { dgvData.AfterRowSelectionChanged -= value; }
        }

        public event EventHandler<DataGridRowEventArgs> RowDoubleClick
        {
            add { dgvData.RowDoubleClick += value; }
            remove { dgvData.RowDoubleClick -= value; }
        }

        /// <summary>
        /// The ObjectBuilder [CreateNew] attribute makes the builder create a new presenter and
        /// inject it through this setter.
        /// </summary>
        [CreateNew]
        public ElsterListPresenter Presenter
        {
            get { return _ViewPresenter; }
            // Stores the presenter both here and in the base view's BasePresenter, so the base
            // class works with the same instance.
            set { BasePresenter = _ViewPresenter = value; }
        }

        public ElsterView()
        {
            InitializeComponent();

            // Gives the grid an empty menu, which the Model setter later fills with the default
            // command items.
            dgvData.ContextMenuStrip = new ContextMenuStrip();
        }
     
        public IElsterModel Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                
                // value must not be null, because its DataSource is read at once.
                dgvData.DataSource = _Model.DataSource;
                dgvData.Focus();

                foreach (var command in dgvData.DefaultCommands)
                {
                    dgvData.ContextMenuStrip.Items.Add(command.ToolStripItem);
                }

                // With no visible rows, the active row is left as it is.
                if ((dgvData.Rows.VisibleRowCount) > 0)
                    dgvData.ActiveRow = dgvData.Rows.VisibleDataRows[0]; 
            }
        }

        /// <summary>
        /// Reads and writes the grid's menu, not the control's own, so replacing it here replaces
        /// the menu that holds the default commands.
        /// </summary>
        public override ContextMenuStrip ContextMenuStrip
        {
            get
            {
                return dgvData.ContextMenuStrip;
            }
            set
            {
                dgvData.ContextMenuStrip = value;
            }
        }

        public string CurrentViewStream
        {
            get
            {
                return dgvData.CurrentViewStream;
            }
            set
            {
                dgvData.CurrentViewStream = value;
            }
        }

        public Basis.Windows.Forms.Commands.CommandCollection DefaultCommands
        {
            get
            {
                return dgvData.DefaultCommands;
            }
        }

        public DataGridSelectedRowsList SelectedRows
        {
            get
            {
                return dgvData.SelectedRows;
            }
        }

        public DataGridRowList Rows
        {
            get
            {
                return dgvData.Rows;
            }
        }

        public DataGridRow ActiveRow
        {
            get
            {
                return dgvData.ActiveRow;
            }
            set
            {
                dgvData.ActiveRow = value;
            }
        }         

        public void Rebind()
        {
            // Without a model, only the existing binding is refreshed.
            if (_Model != null)
            {
                dgvData.DataSource = _Model.DataSource;
            }

            dgvData.RefreshBindings();
            dgvData.RefreshAppearanceRules();
        }

        protected override void Dispose(bool disposing)
        {
            if (dgvData.DataSource != null)
            {
                dgvData.DataSource = null;
            }

            // The command items belong to the grid's command collection; removing them first keeps
            // them from being disposed along with the context menu below.
            foreach (var command in dgvData.DefaultCommands)
            {
                dgvData.ContextMenuStrip.Items.Remove(command.ToolStripItem);
            }

            if (disposing)
            {
                dgvData.ContextMenuStrip.Dispose();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// These are explicit implementations, so callers that hold only IElsterView can marshal
        /// work onto the UI thread.
        /// </summary>
        object IElsterView.Invoke(System.Delegate method)
        {
            return base.Invoke(method);
        }

        IAsyncResult IElsterView.BeginInvoke(System.Delegate method)
        {
            return base.BeginInvoke(method);
        }
    }

}
