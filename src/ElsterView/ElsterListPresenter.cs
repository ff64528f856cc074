using Elrovia.Kernel.Views;

namespace Elrovia.Elster.Versendeliste.ElsterView
{
    /// <summary>
    /// All behaviour comes from ElroviaPresenter bound to IElsterView.
    /// </summary>
    public class ElsterListPresenter : ElroviaPresenter<IElsterView>
    {
    }
}
