using System;
using Elrovia.Elster.Versendeliste.Data;
using Elrovia.Framework.Library.Services;

namespace Elrovia.Elster.Versendeliste.Controller
{
    /// <summary>
    /// Settings of Daten.ini and the post-book entry of imported filings.
    /// </summary>
    public class Utilities
    {
        private readonly ElroviaSettings _Settings;
        private readonly AktenoptionenElster _Aktenoptionen;

        public Utilities(ElroviaSettings settings, AktenoptionenElster aktenoptionen)
        {
            _Settings = settings;
            _Aktenoptionen = aktenoptionen;
            DatenIni = new DatenIniEinstellungen();
        }

        /// <summary>
        /// The switches of Daten.ini.
        /// </summary>
        public DatenIniEinstellungen DatenIni { get; }

        /// <summary>
        /// Writes a post-book entry for a filing imported from the portal. Not written yet: no entry is made.
        /// </summary>
        public void ErzeugePostbucheintrag(Database db, int personId, DateTime erstellung, int finanzamtNr, string finanzamtName, string aktenzeichen, int kanzleiId, int mitarbeiterId, int jahr, string betreff, bool mandantIstKanzlei, int angemeldeterMitarbeiterId)
        {
        }
    }

    /// <summary>
    /// Switches of Daten.ini. The file is not read yet, so every switch is off.
    /// </summary>
    public class DatenIniEinstellungen
    {
        /// <summary>
        /// Skips the check of the ERiC minimum version.
        /// </summary>
        public bool EricVersionCheckerIgnore { get; }
    }
}
