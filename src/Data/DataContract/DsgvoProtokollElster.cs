/*
 * Holds one GDPR audit entry for an ELSTER job: the person and the PersOderMandant flag, the
 * client number and short name, the action code, the send time, the login and employee name, the
 * case type and the year. The parameterless constructor leaves every property at its default. The
 * other copies its ten arguments into the matching properties, and Id stays 0.
 */
using System;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// GDPR audit row (dbo.DsgvoProtokollElster), e.g. for deleting a sent job (Aktion 2).
    /// </summary>
    public class DsgvoProtokollElster
    {
        public DsgvoProtokollElster()
        {
        }

        public DsgvoProtokollElster(int personId, bool persOderMandant, string nummer, string kurzname, int aktion, DateTime gesendetAm, string loginName, string mitarbeiterName, Unterfallart fallart, int jahr)
        {
            PersonId = personId;
            PersOderMandant = persOderMandant;
            Nummer = nummer;
            Kurzname = kurzname;
            Aktion = aktion;
            GesendetAm = gesendetAm;
            LoginName = loginName;
            MitarbeiterName = mitarbeiterName;
            Fallart = fallart;
            Jahr = jahr;
        }

        public int Id { get; set; }

        public int PersonId { get; set; }

        public bool PersOderMandant { get; set; }

        public string Nummer { get; set; }

        public string Kurzname { get; set; }

        public int Aktion { get; set; }

        public DateTime GesendetAm { get; set; }

        public string LoginName { get; set; }

        public string MitarbeiterName { get; set; }

        public Unterfallart Fallart { get; set; }

        public int Jahr { get; set; }
    }
}
