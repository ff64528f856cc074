/*
 * Walks a BrowserPrintCellInfoCollection by position through its int indexer, so the
 * "ProtocolData" substitution also applies during enumeration.
 */
namespace Elrovia.Elster.Versendeliste.Print;

using System.Collections.Generic;
using Elrovia.Print.Interfaces;

class BrowserPrintCellInfoCollectionEnumerator : IEnumerator<INamedValue>
{

    int _Index;
    readonly BrowserPrintCellInfoCollection _Collection;
    public BrowserPrintCellInfoCollectionEnumerator(BrowserPrintCellInfoCollection collection)
    {
        _Collection = collection;
        Reset();
    }


    public INamedValue Current => _Collection[_Index];

    public void Dispose()
    {
    }

    object System.Collections.IEnumerator.Current => Current;

    public bool MoveNext()
    {
        _Index++;
        return _Index < _Collection.Count;
    }

    public void Reset()
    {
        // Starting at -1 makes the first MoveNext land on cell 0.
        _Index = -1;
    }
}
