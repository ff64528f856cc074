// Stand-in for the host's dialog base form (the host program is not here): Escape cancels.
using System.Windows.Forms;

namespace Basis.Windows.Forms
{
    public class DefaultKeyForm : Form
    {
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                OnCancelButtonClicked();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Closes the form with DialogResult.Cancel.
        /// </summary>
        protected virtual void OnCancelButtonClicked()
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
