// Stand-in for the host's UI extension site that shows command holders in a tool strip item collection (a toolbar, menu or context menu).
using System;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.Commands;

namespace Elrovia.Framework.Library.Commands
{
    public class ToolCommandCollection
    {
        private readonly bool _ToolBar;

        public ToolCommandCollection(ToolStripItemCollection items, OwnerTypes ownerType)
        {
            Items = items;
        }

        /// <summary>
        /// A site of the host's shell; a toolbar shows buttons, anything else menu items.
        /// </summary>
        internal ToolCommandCollection(ToolStripItemCollection items, bool toolBar)
        {
            Items = items;
            _ToolBar = toolBar;
        }

        public enum OwnerTypes
        {
            ContextMenu
        }

        internal ToolStripItemCollection Items { get; }

        /// <summary>
        /// Shows the holder: a separator, a drop-down with its sub-commands, or an item that runs its command and is
        /// enabled while the command's status is Enabled.
        /// </summary>
        internal void Add(CommandHolder holder, ManagedObjectCollection<Command> commands)
        {
            Items.Add(Create(holder, commands, !_ToolBar));
        }

        private static ToolStripItem Create(CommandHolder holder, ManagedObjectCollection<Command> commands, bool menu)
        {
            if (holder.Type == CommandTypes.Separator)
            {
                return new ToolStripSeparator { Name = holder.Name };
            }
            bool dropDown = holder.Type == CommandTypes.Dropdown;
            ToolStripItem item = menu ? new ToolStripMenuItem() : dropDown ? new ToolStripDropDownButton() : (ToolStripItem)new ToolStripButton();
            item.Name = holder.Name;
            item.Text = holder.Text;
            item.ToolTipText = holder.ToolTip ?? holder.Text;
            item.Image = holder.Image?.ToBitmap();
            if (!menu && holder.ViewStyle == CommandViewStyle.Image && item.Image != null)
            {
                item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            }
            Command command = commands[holder.Name];
            if (dropDown)
            {
                foreach (CommandHolder sub in holder.Commands)
                {
                    ((ToolStripDropDownItem)item).DropDownItems.Add(Create(sub, commands, true));
                }
            }
            else
            {
                item.Click += (s, e) => command.Execute();
            }
            EventHandler follow = (s, e) =>
            {
                Control owner = item.Owner;
                Action set = () => item.Enabled = command.Status == CommandStatus.Enabled;
                if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
                {
                    owner.BeginInvoke(set);
                }
                else
                {
                    set();
                }
            };
            follow(null, null);
            command.Changed += follow;
            item.Disposed += (s, e) => command.Changed -= follow;
            return item;
        }
    }
}
