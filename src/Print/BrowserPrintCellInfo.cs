/*
 * Wraps one key/value string pair as a printable cell. Name returns the key, and GetFormattedValue
 * returns the value unchanged.
 */
namespace Elrovia.Elster.Versendeliste.Print;
using System.Collections.Generic;

using Elrovia.Print.Interfaces;

class BrowserPrintCellInfo : INamedValue
{
    readonly KeyValuePair<string, string> _Cell;
    public BrowserPrintCellInfo(KeyValuePair<string, string> cell)
    {
        _Cell = cell;
    }

    public string GetFormattedValue()
    {
        return _Cell.Value;
    }

    public string Name => _Cell.Key;
}
