// Stand-in for the host's view/presenter pair and help context handed to a work item.
using System.Windows.Forms;

namespace Elrovia.Framework.Library
{
    public class ViewPresenterPair<TIView>
    {
        public ViewPresenterPair(TIView view)
        {
            View = view;
        }

        public TIView View { get; }
    }

    public class HelpContext
    {
        public HelpNavigator Command { get; set; }

        public string Parameter { get; set; }

        public string Url { get; set; }

        public Control ParentControl { get; set; }
    }
}
