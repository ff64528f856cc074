/*
 * Builds a print section from grid rows. The text of seven named cells in each data row is copied
 * into an in-memory DataTable with English column names. The table's rows are then exposed as data
 * informations through BrowserPrintRowCollection. Document informations stays an empty
 * NamedValueCollection.
 */
namespace Elrovia.Elster.Versendeliste.Print;

using System.Collections.Generic;
using System.Data;
using Basis.Windows.Forms.Browser;
using Elrovia.Print;
using Elrovia.Print.Interfaces;

class BrowserPrintSection : ISection
{
    readonly NamedValueCollection _DocumentInfos;
    readonly BrowserPrintRowCollection _DataInfos;

    public BrowserPrintSection(string name, IEnumerable<DataGridRow> dataGridRowRows)
    {
        Name = name;

        var dt = new DataTable("Elster Versendeliste");

        dt.Columns.Add(new DataColumn("TaxCaseMandator"));
        dt.Columns.Add(new DataColumn("ClientNumber"));
        dt.Columns.Add(new DataColumn("StatusObject"));
        dt.Columns.Add(new DataColumn("TaxName"));
        dt.Columns.Add(new DataColumn("SendOn"));
        dt.Columns.Add(new DataColumn("TeleNumber"));
        dt.Columns.Add(new DataColumn("Amount"));

        foreach (DataGridRow rw in dataGridRowRows)
        {
            // Only data rows are copied, so every other grid row is left out of the printout.
            if (rw.IsDataRow)
            {
                var dr1 = dt.NewRow();

                // Values are matched to columns by position: Kurzname goes to TaxCaseMandator,
                // Nummer to ClientNumber, and so on. A new column therefore needs the same place
                // in both lists.
                dr1.ItemArray = new object[]
                            {
                                    rw.Cells["Kurzname"].Text,
                                    rw.Cells["Nummer"].Text,
                                    rw.Cells["Status"].Text,
                                    rw.Cells["Fallart"].Text,
                                    rw.Cells["GesendetAm"].Text,
                                    rw.Cells["Telenummer"].Text,
                                    rw.Cells["Betrag"].Text
                            };

                dt.Rows.Add(dr1);
            }
        }

        _DataInfos = new BrowserPrintRowCollection(dt.Rows);

        _DocumentInfos = new NamedValueCollection();
    }

    public IDataElementCollection DataInformations => _DataInfos;

    public INamedValueCollection DocumentInformations => _DocumentInfos;

    public string Name { get; }
}
