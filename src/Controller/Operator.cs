using System;
using System.Collections.Generic;
using Elrovia.Data.Cache.DataObjects;
using Elrovia.Elster.Versendeliste.Data.DataContract;
using Elrovia.Elster.Versendeliste.Data.Fallarten;
using Microsoft.Practices.CompositeUI.Collections;

namespace Elrovia.Elster.Versendeliste.Controller
{
    /// <summary>
    /// Sending, send settings and print preview of jobs. The context belongs to the caller, who
    /// saves the changes.
    /// </summary>
    public class Operator : IDisposable
    {
        private readonly ElsterContext _ElsterContext;
        private readonly int _EmployeeId;
        private readonly Basis.DataLayer.DataContext _DataContext;
        private readonly DocumentCache _Cache;
        private readonly ServiceCollection _Services;

        public Operator(ElsterContext ctx, int employeeId, Basis.DataLayer.DataContext dataContext, DocumentCache cache, ServiceCollection services)
        {
            _ElsterContext = ctx;
            _EmployeeId = employeeId;
            _DataContext = dataContext;
            _Cache = cache;
            _Services = services;
        }

        /// <summary>
        /// Refreshes the sender address in the job's XML. Not written yet: the XML stays as it is.
        /// </summary>
        public void AktualisiereAbsenderadresse(Auftrag auftrag, FallArtBase fallArt)
        {
        }

        /// <summary>
        /// Refreshes the assessment key in the job's XML. Not written yet: the XML stays as it is.
        /// </summary>
        public void AktualisiereBescheidschlüssel(Auftrag auftrag, FallArtBase fallArt, Versandweg versandweg, bool vorschau)
        {
        }

        /// <summary>
        /// The print preview PDF of the job, or null when none could be made. No preview is made yet.
        /// </summary>
        public byte[] GibDruckvorschau(Auftrag auftrag, string passwort)
        {
            return null;
        }

        /// <summary>
        /// Lets the user edit the send settings of an unsent job. Not written yet: nothing is shown.
        /// </summary>
        public void EinstellungenBearbeiten(Auftrag auftrag)
        {
        }

        /// <summary>
        /// Shows the send dialog and sets the status of each job sent. Not written yet: no job is sent.
        /// </summary>
        public void ZeigeSendedialogAn(List<Auftrag> aufträge)
        {
        }

        public void Dispose()
        {
        }
    }
}
