// Stand-in for the host program's record functions (the host program is not here).
using System;
using System.Collections.Generic;

namespace DRAVABEX.Applications.Global.Base
{
    public static class Functions
    {
        /// <summary>Last Elster status per document id.</summary>
        public static readonly Dictionary<int, int> ElsterStatus = new Dictionary<int, int>();

        /// <summary>Last disclosure status (success, date, order number) per document id.</summary>
        public static readonly Dictionary<int, Tuple<bool, DateTime, string>> OffenlegungsStatus = new Dictionary<int, Tuple<bool, DateTime, string>>();

        public static IDisposable GetTL()
        {
            return new Scope();
        }

        public static void SetElsterStatus(int status, int documentId)
        {
            lock (ElsterStatus)
            {
                ElsterStatus[documentId] = status;
            }
        }

        public static void SetOffenlegungsStatus(bool erfolgreich, int documentId, DateTime datum, string auftragsnummer)
        {
            lock (OffenlegungsStatus)
            {
                OffenlegungsStatus[documentId] = Tuple.Create(erfolgreich, datum, auftragsnummer);
            }
        }

        private sealed class Scope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
