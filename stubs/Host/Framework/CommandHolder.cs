// Stand-in for the host's command holder: how a command appears in the UI extension sites.
using System.Collections.Generic;
using System.Drawing;

namespace Elrovia.Framework.Library.Commands
{
    public class CommandHolder
    {
        /// <summary>
        /// Name of the work item command the item runs.
        /// </summary>
        public string Name { get; set; }

        public string Text { get; set; }

        public Icon Image { get; set; }

        public CommandTypes Type { get; set; }

        public IList<string> Sites { get; set; }

        public CommandViewStyle ViewStyle { get; set; }

        public string ToolTip { get; set; }

        /// <summary>
        /// Items of a drop-down.
        /// </summary>
        public List<CommandHolder> Commands { get; } = new List<CommandHolder>();
    }

    public enum CommandTypes
    {
        Default,
        Button,
        Dropdown,
        Separator
    }

    public enum CommandViewStyle
    {
        ImageAndText,
        Image
    }
}
