using System.Collections.Generic;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Jobs shown as grid rows, each with its earlier jobs in HistoryObjects.
    /// </summary>
    public class HierarchicalElsterObjectList : List<Auftrag>
    {
    }
}
