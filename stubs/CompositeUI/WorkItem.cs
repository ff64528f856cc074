// Stand-in for the Composite UI work item: the container of items, services, commands and UI extension sites.
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.UIElements;

namespace Microsoft.Practices.CompositeUI
{
    public class WorkItem
    {
        public WorkItem()
        {
            Items = new ManagedObjectCollection<object>(this);
            Commands = new ManagedObjectCollection<Command>(this);
        }

        public ManagedObjectCollection<object> Items { get; }

        public ServiceCollection Services { get; } = new ServiceCollection();

        public ManagedObjectCollection<Command> Commands { get; }

        public UIExtensionSiteCollection UIExtensionSites { get; } = new UIExtensionSiteCollection();

        /// <summary>
        /// The work item is built: its own [CommandHandler] methods are wired to its commands.
        /// </summary>
        public virtual void OnBuiltUp(string id)
        {
            Items.Wire(this, true);
        }

        /// <summary>
        /// The work item is torn down: its own command handlers are unwired.
        /// </summary>
        public virtual void OnTearingDown()
        {
            Items.Wire(this, false);
        }
    }
}
