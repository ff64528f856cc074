// Stand-in for the host's base work item, which holds the cached data of the opened file.
using Elrovia.Data.Cache.DataObjects;
using Microsoft.Practices.CompositeUI;

namespace Elrovia.Kernel
{
    public class ElroviaBaseWorkItem : WorkItem
    {
        public DocumentCache Cache { get; set; } = new DocumentCache();
    }
}
