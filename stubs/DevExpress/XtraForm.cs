// Stand-in for a UI suite's form base (the suite is not here): a plain Windows Forms form.
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public FormIconOptions IconOptions { get; } = new FormIconOptions();
    }

    public class FormIconOptions
    {
        public Image Image { get; set; }
    }
}
