// Stand-in for the host's label, combo box and rich text box controls (the host program is not here).
namespace Basis.Windows.Forms
{
    public class Label : System.Windows.Forms.Label
    {
        /// <summary>
        /// The control this label describes.
        /// </summary>
        public System.Windows.Forms.Control Extendee { get; set; }
    }

    public class ComboBox : System.Windows.Forms.ComboBox
    {
    }

    public class RichTextBox : System.Windows.Forms.RichTextBox
    {
    }
}
