// Stand-in for the host's ERiC operator (parent window and password check of a file).
using System;
using System.Drawing;
using System.Windows.Forms;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Framework.Library.Services;
using Elrovia.Host;
using Elrovia.Kernel;
using Microsoft.Practices.CompositeUI.Collections;

namespace Elrovia.Elster.MicroKernel
{
    public class Operator
    {
        private readonly string _Password;

        public Operator(Database db, DocumentCache cache, ServiceCollection services)
        {
            _Password = services?.Get<HostStartOptions>()?.Passwort;
        }

        /// <summary>
        /// Parent window of the ERiC dialogs.
        /// </summary>
        public IntPtr ViewContainer { get; set; }

        /// <summary>
        /// True when the file is password protected and the check failed: the password is asked every time;
        /// a file without password passes.
        /// </summary>
        public bool PasswordCheck(int personId, int documentId, ContextData ctx)
        {
            if (string.IsNullOrEmpty(_Password))
            {
                return false;
            }
            using (var form = new Form { Text = "Kennwort", ClientSize = new Size(300, 64), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var text = new TextBox { Location = new Point(8, 8), Width = 284, UseSystemPasswordChar = true };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 34) };
                var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(216, 34) };
                form.Controls.AddRange(new Control[] { text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() != DialogResult.OK || text.Text != _Password;
            }
        }
    }
}
