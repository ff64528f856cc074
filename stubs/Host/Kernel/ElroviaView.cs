// Stand-in for the host's view and presenter base classes.
using System.Windows.Forms;

namespace Elrovia.Kernel.Views
{
    public interface IElroviaView
    {
    }

    public class ElroviaView : UserControl, IElroviaView
    {
        protected object BasePresenter { get; set; }
    }

    public class ElroviaPresenter<TView>
    {
    }
}
