// Stand-in for the host's view and presenter base classes.
using System.Windows.Forms;

namespace Elrovia.Kernel.Views
{
    public interface IElroviaView
    {
    }

    public class ElroviaView : UserControl, IElroviaView
    {
        public ElroviaView()
        {
            Controls.Add(ToolBar);
        }

        protected object BasePresenter { get; set; }

        /// <summary>
        /// The view's toolbar at its top: the host's "Smartpart" UI extension site.
        /// </summary>
        internal ToolStrip ToolBar { get; } = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
    }

    public class ElroviaPresenter<TView>
    {
    }
}
