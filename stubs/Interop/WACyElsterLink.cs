// Stand-in for the COM library of the assessment-fetch dialog (the other program is not here).
using System.Windows.Forms;
using Interop.WACyElsterBasis;

namespace Interop.WACyElsterLink
{
    public class CElsterLinkMainClass
    {
        public int plCallerHwnd { get; set; }

        public void gConstructor()
        {
        }

        public void gDestructor()
        {
        }

        /// <summary>The dialog that fetches tax notices; here a message naming what it was given.</summary>
        public void gShowBescheidAbholen(int mitId, int zustKanzlei, geBasisSystemTyp systemTyp, ref string errorMessage)
        {
            MessageBox.Show($"Bescheide abholen: Mitarbeiter {mitId}, Kanzlei {zustKanzlei}, System {systemTyp}", "Bescheidabruf");
        }
    }
}
