/*
 * Decides whether two Auftrag instances count as the same order by comparing eight fields, and
 * builds the hash code from those same eight fields. Hash-based collections such as HashSet or
 * Dictionary can therefore treat equal orders as one key.
 */
using System;
using System.Collections.Generic;
using Elrovia.Elster.Versendeliste.Data.DataContract;


namespace Elrovia.Elster.Versendeliste.ElsterView
{
    internal class AuftragEqualityComparer : IEqualityComparer<Auftrag>
    {
        public bool Equals(Auftrag x, Auftrag y)
        {
            // The same reference, including two nulls, is equal without looking at any field.
            if (Object.ReferenceEquals(x, y))
                return true;

            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            return (x.Steuernummer == y.Steuernummer) 
                && (x.Anlagennummer == y.Anlagennummer) 
                && (x.Fallart == y.Fallart) 
                && (x.Jahr == y.Jahr) 
                && (x.Zeitraum == y.Zeitraum)
                && (x.Leitsteuernummer == y.Leitsteuernummer)
                && (x.PersonId == y.PersonId)
                && (x.DocumentId == y.DocumentId);
        }

        public int GetHashCode(Auftrag obj)
        {
            if (Object.ReferenceEquals(obj, null))
                return 0;

            // Only the two tax-number fields are null-checked here; a null one adds 0.
            var hashSteuerNummer = obj.Steuernummer == null ? 0 : obj.Steuernummer.GetHashCode();
            var hashAnlagennummer = obj.Anlagennummer.GetHashCode();
            var hashFallart = obj.Fallart.GetHashCode();
            var hashJahr = obj.Jahr.GetHashCode();
            var hashZeitraum = obj.Zeitraum.GetHashCode();
            var hashLeitsteuernummer = obj.Leitsteuernummer == null ? 0 : obj.Leitsteuernummer.GetHashCode();
            var hashPersonId = obj.PersonId.GetHashCode();
            var hashDocId = obj.DocumentId.GetHashCode();

            // Starts at 17, then for each field multiplies by 23 before adding that field's hash,
            // so the order of the fields changes the result.
            return (((((((((17 * 23) + hashSteuerNummer) * 23 + hashAnlagennummer) * 23 + hashFallart) * 23 + hashJahr) * 23 + hashZeitraum) * 23 + hashLeitsteuernummer) * 23 + hashPersonId) * 23) + hashDocId;
        }
    }
}
