/*
 * Contract for the grid view of the send list. It exposes the rows, the selection and the active
 * row, and it raises events when these change or when a row is double-clicked. It also holds the
 * IElsterModel whose data it displays.
 */
namespace Elrovia.Elster.Versendeliste.ElsterView
    {
    using System;
    using System.Windows.Forms;

    using Basis.Windows.Forms.Browser;
    using Basis.Windows.Forms.Commands;

    using Elrovia.Elster.Versendeliste.Interfaces;
    using Elrovia.Kernel.Views;

    public interface IElsterView : IElroviaView, IDisposable
        {
        event EventHandler<InitializeLayoutEventArgs> InitializeLayout;
        event EventHandler ActiveRowChanged;
        event EventHandler SelectedRowsChanged;
        event EventHandler<DataGridRowEventArgs> RowDoubleClick;

        IElsterModel Model { get; set; }
        DataGridSelectedRowsList SelectedRows { get; }
        DataGridRow ActiveRow { get; set; }
        DataGridRowList Rows { get; }

        CommandCollection DefaultCommands { get; }

        ContextMenuStrip ContextMenuStrip { get; set; }

        string CurrentViewStream { get; set; }

        void Rebind();
        /// <summary>
        /// These have the same shapes as Control.Invoke and BeginInvoke, so callers can run a
        /// delegate on the view's UI thread.
        /// </summary>
        object Invoke(Delegate method);
        IAsyncResult BeginInvoke(Delegate method);
        }
    }
