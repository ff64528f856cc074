/*
 * Adapts the non-generic enumerator of a DataRowCollection into one that yields
 * INamedValueCollection, passing MoveNext and Reset straight through to it.
 */
namespace Elrovia.Elster.Versendeliste.Print;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Elrovia.Print.Interfaces;

class BrowserPrintRowCollectionEnumerator : IEnumerator<INamedValueCollection>
{
    readonly IEnumerator _Enumerator;
    public BrowserPrintRowCollectionEnumerator(DataRowCollection rows)
    {
        _Enumerator = rows.GetEnumerator();
        Reset();
    }

    /// <summary>
    /// Each read of Current builds a new cell collection around the current DataRow, so repeated
    /// reads give distinct but equivalent objects.
    /// </summary>
    public INamedValueCollection Current => new BrowserPrintCellInfoCollection((DataRow)_Enumerator.Current);

    public void Dispose()
    {
    }

    object System.Collections.IEnumerator.Current => Current;

    public bool MoveNext()
    {
        return _Enumerator.MoveNext();
    }

    public void Reset()
    {
        _Enumerator.Reset();
    }
}
