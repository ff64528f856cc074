using System;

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
        }
    }
}
