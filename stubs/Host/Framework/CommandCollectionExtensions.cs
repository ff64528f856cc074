// Stand-in for the host's helper that offers a grid default command as a work item command.
using System.Collections.Generic;
using System.Windows.Forms;
using Basis.Windows.Forms.Commands;
using Elrovia.Framework.Resources;
using Microsoft.Practices.CompositeUI.Collections;
using Microsoft.Practices.CompositeUI.Commands;

namespace Elrovia.Framework.Library.Commands
{
    public static class CommandCollectionExtensions
    {
        /// <summary>
        /// Adds a toolbar holder and a command named name that runs the grid's command of that name.
        /// </summary>
        public static void CopyExportCommandFrom(this CommandCollection gridCommands, List<CommandHolder> holders, ManagedObjectCollection<Command> commands, string name)
        {
            DefaultCommand source = gridCommands.Find(name);
            if (source == null)
            {
                return;
            }
            holders.Add(new CommandHolder
            {
                Type = CommandTypes.Button,
                Name = name,
                Text = source.Text,
                Image = ResourceAccess.GetIcon(name),
                Sites = new List<string> { ElroviaWorkItem<Control, object>.UIExtensionSiteSmartpart }
            });
            commands[name].ExecuteAction += (sender, e) => source.Execute();
        }
    }
}
