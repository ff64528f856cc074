/*
 * Picks an attachment helper for an Auftrag and defines the members every helper offers. The
 * static factory maps the order's Fallart to one of five concrete helpers, each of which lists
 * attachments and displays one. The chosen helper keeps the Auftrag it was built from and uses it
 * in ZeigeAnlage. ElsterContext and WorkItem go only to the helpers whose constructors take them.
 */
namespace Elrovia.Elster.Versendeliste.Anlagenhelper
{
    using System;
    using System.Collections.Generic;

    using Elrovia.Elster.Versendeliste.Data.DataContract;

    using DRAVABEX.Extensions;
    using Microsoft.Practices.CompositeUI;

    public abstract class AnlagenHelper
        {
        /// <summary>
        /// Fallarten handled by AnlagenHelperENachrichten. The factory tests this list before its
        /// single-value branches, so a Fallart added here takes precedence over any of them.
        /// </summary>
        private static List<Unterfallart> eNachrichtFallarten = new List<Unterfallart>() { 
            Unterfallart.ausgehend_Buchungsinformation_BILA_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_DiFin_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_EBilanz_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_GuV_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_IAB_Kurzform,  
            Unterfallart.ausgehend_Buchungsinformation_NaBit_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_ZMKMeldung_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_ZM_INTRA_Kurzform, 
            Unterfallart.ausgehend_Buchungsinformation_ZM_OSS_KURZ, 
            Unterfallart.ausgehend_Buchungsinformation_ZM_Sammelmeldung_Kurzform, 
            Unterfallart.ausgehend_creditreform, 
            Unterfallart.ausgehend_creditreform_eRegister, 
            Unterfallart.ausgehend_Datenabholung_elektronische_Kontoauszüge, 
            Unterfallart.ausgehend_Datenabholung_elektronische_Kontoauszüge_Blanko, 
            Unterfallart.ausgehend_Datenabholung_elektronische_Kontoauszüge_nur_Recherche, 
            Unterfallart.ausgehend_Handelsregister, 
            Unterfallart.ausgehend_LSt_PAP_Pauschale_FreibetragStv_Mitteilung, 
            Unterfallart.ausgehend_LuD_Synchronisation, 
            Unterfallart.ausgehend_LuD_Synchronisation_mit_Fremdbuchungsinfo, 
            Unterfallart.ausgehend_VorabSend, 
            Unterfallart.ausgehend_VorabSend_mit_Freitextzeile, 
            Unterfallart.ausgehend_ZM_OSS_lang, 
            Unterfallart.eingehend_Anfrage_Empfangsbevollmächtigung, 
            Unterfallart.eingehend_Anfrage_Rückstände, 
            Unterfallart.eingehend_ATD_einheitliche_Anforderung, 
            Unterfallart.eingehend_ATD_einheitliche_Quittung, 
            Unterfallart.eingehend_ATD_Fehlerquittung };

        /// <summary>
        /// Returns attachment names; the Offenlegung and Steuern helpers return an empty list.
        /// </summary>
        public abstract List<string> GetAnlagen();

        /// <summary>
        /// Shared fallback message for subclasses when no PDF can be shown, e.g. Offenlegung shows
        /// it after a missing file or folder.
        /// </summary>
        protected void ShowMessage()
        {
            System.Windows.Forms.MessageBox.Show("Für diesen Fall existiert kein PDF für die Anzeige.");
            }

        public abstract void ZeigeAnlage();

        /// <summary>
        /// Set once by the constructor and read-only afterwards, so each helper stays bound to one
        /// Auftrag.
        /// </summary>
        protected Auftrag Auftrag { get; }

        public AnlagenHelper(Auftrag auftrag)
        {
            this.Auftrag = auftrag;
            }

        /// <summary>
        /// auftrag must be non-null because its Fallart is read at once. Example:
        /// eingehend_Bescheid_EBilanz gives AnlagenHelperEBilanz, ausgehend_OffenlegungDifin gives
        /// AnlagenHelperOffenlegung, and any Fallart outside the list and the three named cases
        /// falls through to AnlagenHelperSteuern.
        /// </summary>
        public static AnlagenHelper GetAnlagenHelper(Auftrag auftrag, ElsterContext elsterContext, WorkItem workItem)
        {
            if (eNachrichtFallarten.Contains(auftrag.Fallart)) return new AnlagenHelperENachrichten(auftrag, elsterContext);
            else if (auftrag.Fallart == Unterfallart.eingehend_Bescheid_EBilanz) return new AnlagenHelperEBilanz(auftrag);
            else if (auftrag.Fallart == Unterfallart.ausgehend_BilanzDiFin) return new AnlagenHelperDiFin(auftrag);
            else if (auftrag.Fallart == Unterfallart.ausgehend_OffenlegungDifin) return new AnlagenHelperOffenlegung(auftrag, workItem);
            else return new AnlagenHelperSteuern(auftrag);
            }
        }
    }
