/*
 * Exposes a DataRowCollection to the print interfaces. Count passes straight through, and each
 * enumeration gets a fresh BrowserPrintRowCollectionEnumerator over the same rows.
 */
namespace Elrovia.Elster.Versendeliste.Print;
using System.Collections.Generic;
using System.Data;
using Elrovia.Print.Interfaces;

class BrowserPrintRowCollection : IDataElementCollection
{
    readonly DataRowCollection _Rows;
    public BrowserPrintRowCollection(DataRowCollection rows)
    {
        _Rows = rows;
    }

    public int Count => _Rows.Count;

    public IEnumerator<INamedValueCollection> GetEnumerator()
    {
        return new BrowserPrintRowCollectionEnumerator(_Rows);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
