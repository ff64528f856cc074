using System;
using System.Data.SqlClient;
using System.IO;
using Basis.Tools;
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

        public Utilities(ElroviaSettings settings, AktenoptionenElster aktenoptionen)
        {
            _Settings = settings;
            DatenIni = new DatenIniEinstellungen(new IniFileWrapper(Path.Combine(settings.DataPath(), "Daten.ini")));
        }

        /// <summary>
        /// The switches of Daten.ini, read once.
        /// </summary>
        public DatenIniEinstellungen DatenIni { get; }

        /// <summary>
        /// Writes a post-book entry (a row of dbo.Postbuch) for a filing imported from the portal:
        /// the tax office's letter as received mail of the client.
        /// </summary>
        public void ErzeugePostbucheintrag(Database db, int personId, DateTime erstellung, int finanzamtNr, string finanzamtName, string aktenzeichen, int kanzleiId, int mitarbeiterId, int jahr, string betreff, bool mandantIstKanzlei, int angemeldeterMitarbeiterId)
        {
            using (var connection = new SqlConnection(_Settings.ConnectionString))
            using (var command = new SqlCommand("INSERT INTO Postbuch (PersonId, Eingang, FinanzamtNr, Absender, Aktenzeichen, KanzleiId, MitarbeiterId, Jahr, Betreff, MandantIstKanzlei, ErfasstVon, ErfasstAm) "
                + "VALUES (@PersonId, @Eingang, @FinanzamtNr, @Absender, @Aktenzeichen, @KanzleiId, @MitarbeiterId, @Jahr, @Betreff, @MandantIstKanzlei, @ErfasstVon, @ErfasstAm)", connection))
            {
                command.Parameters.AddWithValue("@PersonId", personId);
                command.Parameters.AddWithValue("@Eingang", erstellung);
                command.Parameters.AddWithValue("@FinanzamtNr", finanzamtNr);
                command.Parameters.AddWithValue("@Absender", (object)finanzamtName ?? DBNull.Value);
                command.Parameters.AddWithValue("@Aktenzeichen", (object)aktenzeichen ?? DBNull.Value);
                command.Parameters.AddWithValue("@KanzleiId", kanzleiId);
                command.Parameters.AddWithValue("@MitarbeiterId", mitarbeiterId);
                command.Parameters.AddWithValue("@Jahr", jahr);
                command.Parameters.AddWithValue("@Betreff", (object)betreff ?? DBNull.Value);
                command.Parameters.AddWithValue("@MandantIstKanzlei", mandantIstKanzlei);
                command.Parameters.AddWithValue("@ErfasstVon", angemeldeterMitarbeiterId);
                command.Parameters.AddWithValue("@ErfasstAm", DateTime.Now);

                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Switches of Daten.ini (section [Elster]; "1" or "true" switches on).
    /// </summary>
    public class DatenIniEinstellungen
    {
        internal DatenIniEinstellungen(IniFileWrapper ini)
        {
            string wert = ini.GetIniValue("Elster", "EricVersionCheckerIgnore");
            EricVersionCheckerIgnore = wert == "1" || string.Equals(wert, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Skips the check of the ERiC minimum version.
        /// </summary>
        public bool EricVersionCheckerIgnore { get; }
    }
}
