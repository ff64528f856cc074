/*
 * Numbers each ELSTER case type and gives it a German display name, grouped by tax: income tax at
 * 1 and 11 to 16, trade tax at 20 and 21, corporation tax 30 to 39, turnover tax and profit
 * assessments 50 to 58, general cases 90 to 92, disclosure 600, electronic messages 700 to 726,
 * two markers at 800 and 900, and the ASP types. The aliases at the end share those numbers, so
 * comparing with an alias is the same as comparing with the described name, and a switch can list
 * only one name per value.
 */
using System.ComponentModel;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Case type of a filing (column ElsterAuftrag.Fallart): the ELSTER case code read from the
    /// filing's &lt;Unterfallart&gt;. Names of the same value are aliases; only one of them carries
    /// the description. All values stay below 1000, except the three ASP types 6998 to 7000.
    /// </summary>
    public enum Unterfallart
    {
        /// <summary>No case type; as a filter it means "all".</summary>
        [Description("Alle Fallarten")]
        Undefined = 0,

        // Income tax.
        [Description("Einkommensteuererklärung")]
        Einkommensteuererklärung = 1,

        /// <summary>
        /// Income tax variants run 11 to 16 rather than following on from 1, so 2 to 10 are unused.
        /// </summary>
        [Description("Einkommensteuer-Vorauszahlung")]
        Einkommensteuervorauszahlung = 11,

        [Description("Einkommensteuer-Erstattung")]
        Einkommensteuererstattung = 12,

        [Description("Steuererstattung")]
        Steuererstattung = 13,

        [Description("Einkommensteuererklärung (Vorauszahlung)")]
        EinkommensteuererklärungsVorauszahlung = 14,

        [Description("Anpassung der Einkommensteuer-Vorauszahlungen")]
        EinkommensteuerAnpassungVorauszahlung = 15,

        [Description("Kapitalertragsteuer")]
        Kapitalertragsteuer = 16,

        // Trade tax (20 and 21: GewSt and GewSt-Zerlegung).
        [Description("Gewerbesteuererklärung")]
        Gewerbesteuererklärung = 20,

        [Description("Gewerbesteuerzerlegung")]
        Gewerbesteuererklärungsinfo = 21,

        // Corporation tax.
        [Description("Körperschaftsteuererklärung")]
        Körperschaftsteuererklärung = 30,

        [Description("Körperschaftsteuererklärung (teilweise steuerpflichtig, E-Bilanz)")]
        KöStErklärungTpflEBil = 31,

        [Description("Körperschaftsteuererklärung (Beendigung der Steuerpflicht)")]
        KöStErklärungBeendigungKStPfl = 32,

        [Description("Körperschaftsteuererklärung (Nichtunternehmen)")]
        KstErklärungNichtUnternehmen = 33,

        /// <summary>
        /// Corporation tax leaves 34 to 38 unused; the public-law variant takes 39.
        /// </summary>
        [Description("Körperschaftsteuererklärung (öffentlich-rechtliches Unternehmen)")]
        KöstErklärungÖffentRechtlichUnternehmen = 39,

        // Turnover tax.
        [Description("Umsatzsteuer-Voranmeldung")]
        Umsatzsteuervoranmeldung = 50,

        /// <summary>
        /// Turnover tax uses 50 to 53 and 56; 54 and 55 are unused.
        /// </summary>
        [Description("Dauerfristverlängerung")]
        DauerfristverlängerungUSt = 51,

        [Description("Sammelanmeldung")]
        Unterfallart_SammelAnmeldung = 52,

        [Description("Zusammenfassende Meldung")]
        ZusammenfassendeMeldung = 53,

        [Description("Umsatzsteuererklärung")]
        Umsatzsteuererklärung = 56,

        // Assessments of profits.
        [Description("Gewinnfeststellungserklärung")]
        Gewinnfeststellungserklärung = 57,

        [Description("Feststellungserklärung")]
        Feststellungserklärung = 58,

        /// <summary>
        /// 90 to 92 belong to no single tax.
        /// </summary>
        [Description("Standard")]
        Standard = 90,

        [Description("Signaturanbringung fremder Steuerfall")]
        SignaturanbringungFremderSteuerfall = 91,

        [Description("Vollmacht")]
        Vollmacht = 92,

        /// <summary>
        /// Three names share 600: this one, Unterfallart_Offenlegung and
        /// ausgehend_OffenlegungDifin.
        /// </summary>
        [Description("Offenlegung")]
        Offenlegung = 600,

        // Electronic messages (read from dbo.eNachricht).
        [Description("Buchungsinformation Bilanz (Kurzform)")]
        ausgehend_Buchungsinformation_BILA_Kurzform = 700,

        /// <summary>
        /// Outgoing messages (ausgehend_) run without gaps from 700 to 721, and incoming ones
        /// (eingehend_) run from 722 to 726. The next free value is therefore 727, which is still
        /// below the 800 marker.
        /// </summary>
        [Description("Buchungsinformation DiFin (Kurzform)")]
        ausgehend_Buchungsinformation_DiFin_Kurzform = 701,

        [Description("Buchungsinformation E-Bilanz (Kurzform)")]
        ausgehend_Buchungsinformation_EBilanz_Kurzform = 702,

        [Description("Buchungsinformation GuV (Kurzform)")]
        ausgehend_Buchungsinformation_GuV_Kurzform = 703,

        [Description("Buchungsinformation IAB (Kurzform)")]
        ausgehend_Buchungsinformation_IAB_Kurzform = 704,

        [Description("Buchungsinformation NaBiT (Kurzform)")]
        ausgehend_Buchungsinformation_NaBit_Kurzform = 705,

        [Description("Buchungsinformation ZM-Korrekturmeldung (Kurzform)")]
        ausgehend_Buchungsinformation_ZMKMeldung_Kurzform = 706,

        [Description("Buchungsinformation ZM innergemeinschaftlich (Kurzform)")]
        ausgehend_Buchungsinformation_ZM_INTRA_Kurzform = 707,

        [Description("Buchungsinformation ZM OSS (Kurzform)")]
        ausgehend_Buchungsinformation_ZM_OSS_KURZ = 708,

        [Description("Buchungsinformation ZM-Sammelmeldung (Kurzform)")]
        ausgehend_Buchungsinformation_ZM_Sammelmeldung_Kurzform = 709,

        [Description("Creditreform")]
        ausgehend_creditreform = 710,

        [Description("Creditreform eRegister")]
        ausgehend_creditreform_eRegister = 711,

        [Description("Datenabholung elektronische Kontoauszüge")]
        ausgehend_Datenabholung_elektronische_Kontoauszüge = 712,

        [Description("Datenabholung elektronische Kontoauszüge (blanko)")]
        ausgehend_Datenabholung_elektronische_Kontoauszüge_Blanko = 713,

        [Description("Datenabholung elektronische Kontoauszüge (nur Recherche)")]
        ausgehend_Datenabholung_elektronische_Kontoauszüge_nur_Recherche = 714,

        [Description("Handelsregister")]
        ausgehend_Handelsregister = 715,

        [Description("Mitteilung LSt-Pauschale/Freibetrag")]
        ausgehend_LSt_PAP_Pauschale_FreibetragStv_Mitteilung = 716,

        [Description("LuD-Synchronisation")]
        ausgehend_LuD_Synchronisation = 717,

        [Description("LuD-Synchronisation mit Fremdbuchungsinformation")]
        ausgehend_LuD_Synchronisation_mit_Fremdbuchungsinfo = 718,

        [Description("Vorab-Versand")]
        ausgehend_VorabSend = 719,

        [Description("Vorab-Versand mit Freitextzeile")]
        ausgehend_VorabSend_mit_Freitextzeile = 720,

        [Description("ZM OSS (Langform)")]
        ausgehend_ZM_OSS_lang = 721,

        [Description("Anfrage Empfangsbevollmächtigung")]
        eingehend_Anfrage_Empfangsbevollmächtigung = 722,

        [Description("Anfrage Rückstände")]
        eingehend_Anfrage_Rückstände = 723,

        [Description("ATD einheitliche Anforderung")]
        eingehend_ATD_einheitliche_Anforderung = 724,

        [Description("ATD einheitliche Quittung")]
        eingehend_ATD_einheitliche_Quittung = 725,

        [Description("ATD Fehlerquittung")]
        eingehend_ATD_Fehlerquittung = 726,

        // Objection (Einspruch) types lie strictly between these two markers (dbo.eEinspruch).
        Steuern_tmpUnterfallart_Ende = 800,
        /// <summary>
        /// Neither marker carries a Description. Because the bounds are strict, objection types can
        /// only be 801 to 899, and none of them is declared here.
        /// </summary>
        Steuern_OperatorDaten = 900,

        // The three types an ASP client sees; 6998 is the ASP default of the list filter.
        [Description("E-Bilanz")]
        Unterfallart_EBilanz = 6998,

        /// <summary>
        /// Enum.GetValues returns a value once per name, so with the aliases below, 6999 appears
        /// four times, and 6998 and 7000 three times each. A list built from it needs distinct
        /// values.
        /// </summary>
        [Description("Digitaler Finanzbericht")]
        Unterfallart_DiFin = 6999,

        [Description("Sonstige Erklärungen")]
        Unterfallart_Sonstige = 7000,

        // Aliases: list filter names, attachment routing names and the ASP filter names.
        Unterfallart_Anmeldungssteuern = Umsatzsteuervoranmeldung,
        /// <summary>
        /// An alias keeps its target's value, so Unterfallart_DauerFristverlängerung, whether
        /// stored or parsed, is 51 and is the same enum value as DauerfristverlängerungUSt.
        /// </summary>
        Unterfallart_DauerFristverlängerung = DauerfristverlängerungUSt,
        Unterfallart_ZusammenfassendeMeldung = ZusammenfassendeMeldung,
        Unterfallart_USt_Umsatzsteuer = Umsatzsteuererklärung,
        Unterfallart_Offenlegung = Offenlegung,
        ausgehend_OffenlegungDifin = Offenlegung,
        /// <summary>
        /// Both names here are 6998, so either compares equal to Unterfallart_EBilanz, which is
        /// also the ASP filter default.
        /// </summary>
        eingehend_Bescheid_EBilanz = Unterfallart_EBilanz,
        UmsatzsteuerJahreserklaerung = Unterfallart_EBilanz,
        /// <summary>
        /// Three aliases of 6999 follow; Enum.IsDefined and Enum.Parse accept each of their names.
        /// </summary>
        DigitalerFinanzbericht = Unterfallart_DiFin,
        ausgehend_BilanzDiFin = Unterfallart_DiFin,
        EinkommensteuererklaerungOhneUmsatzsteuer = Unterfallart_DiFin,
        /// <summary>
        /// Two more names for 7000 close the list. A member given a number of its own becomes a new
        /// case type rather than an alias.
        /// </summary>
        SonstigeErklärungen = Unterfallart_Sonstige,
        UmsatzsteuerVorankuendigung = Unterfallart_Sonstige
    }
}
