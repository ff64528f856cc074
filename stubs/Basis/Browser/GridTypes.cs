// Stand-in for the host grid's event arguments, data source and view store (the host program is not here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Basis.Windows.Forms.Browser
{
    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(DataGridRow row)
        {
            Row = row;
        }

        public DataGridRow Row { get; }
    }

    public class InitializeLayoutEventArgs : EventArgs
    {
        public InitializeLayoutEventArgs(IList<BandObject> bands)
        {
            Bands = bands;
        }

        public IList<BandObject> Bands { get; }

        /// <summary>
        /// The store of saved layouts for this grid.
        /// </summary>
        public ViewHandlerBase ViewHandler { get; set; }
    }

    /// <summary>
    /// A list whose items' HistoryObjects lists form the lower bands, up to bandCount levels.
    /// </summary>
    public class DataGridSourceHierarchical
    {
        private readonly IList _List;

        public DataGridSourceHierarchical(int bandCount, IList list)
        {
            BandCount = bandCount;
            _List = list;
        }

        internal int BandCount { get; }

        public IList GetData()
        {
            return _List;
        }
    }

    /// <summary>
    /// Base of the host's stores for saved grid layouts.
    /// </summary>
    public class ViewHandlerBase
    {
    }
}
