namespace Elrovia.Elster.Versendeliste.Print;

using System.Collections.Generic;
using System.Data;
using Elrovia.Print.Interfaces;

/// <summary>
/// Exposes one DataRow to printing, one named value per column.
/// </summary>
class BrowserPrintCellInfoCollection : INamedValueCollection
{
    readonly DataRow _Row;
    public BrowserPrintCellInfoCollection(DataRow row)
    {
        _Row = row;
    }

    public int Count => _Row.ItemArray.Length;

    public INamedValue this[string name]
    {
        get {
            // A cell holding "ProtocolData" is replaced by the IsMasterRecord column, where the
            // table has one.
            if (_Row[name].ToString() == "ProtocolData" && _Row.Table.Columns.Contains("IsMasterRecord"))
                name = "IsMasterRecord";
            return new BrowserPrintCellInfo(new KeyValuePair<string, string>(name, _Row[name].ToString()));
            }
    }

    public INamedValue this[int index]
    {
        get {
            // For a "ProtocolData" cell, the IsMasterRecord column is returned instead, where the
            // table has one.
            if (_Row[index].ToString() == "ProtocolData" && _Row.Table.Columns.Contains("IsMasterRecord"))
                index = _Row.Table.Columns.IndexOf("IsMasterRecord");
            return new BrowserPrintCellInfo(new KeyValuePair<string, string>(_Row.Table.Columns[index].ColumnName, _Row[index].ToString()));
        }
    }

    public IEnumerator<INamedValue> GetEnumerator()
    {
        return new BrowserPrintCellInfoCollectionEnumerator(this);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
