using System;
using System.Windows.Forms;
using Elrovia.Host;

namespace Elrovia.Elster.Example
{
    /// <summary>
    /// The host's part: starts the send list the way the tax-office program does.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            HostSession session = HostApplication.Start<Versendeliste.WorkItem>(HostStartOptions.Parse(args));
            Application.Run(session.Shell);
        }
    }
}
