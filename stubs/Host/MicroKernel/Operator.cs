// Stand-in for the host's ERiC operator (parent window and password check of a file).
using System;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Framework.Library.Services;
using Elrovia.Kernel;
using Microsoft.Practices.CompositeUI.Collections;

namespace Elrovia.Elster.MicroKernel
{
    public class Operator
    {
        public Operator(Database db, DocumentCache cache, ServiceCollection services)
        {
        }

        /// <summary>
        /// Parent window of the ERiC dialogs.
        /// </summary>
        public IntPtr ViewContainer { get; set; }

        /// <summary>
        /// True when the file is password protected and the check failed. No file has a password
        /// here, so the check never denies.
        /// </summary>
        public bool PasswordCheck(int personId, int documentId, ContextData ctx)
        {
            return false;
        }
    }
}
