// Stand-in for the host's control commands (the host program is not here): named actions with a tool strip item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Basis.Windows.Forms.Commands
{
    public class DefaultCommand
    {
        private readonly Action _Action;

        public DefaultCommand(string name, string text, Action action)
        {
            Name = name;
            Text = text;
            _Action = action;
            ToolStripItem = new ToolStripButton(text) { Name = name };
            ToolStripItem.Click += (s, e) => Execute();
        }

        public string Name { get; }

        public string Text { get; }

        public ToolStripItem ToolStripItem { get; }

        public void Execute()
        {
            _Action();
        }
    }

    public class CommandCollection : IEnumerable<DefaultCommand>
    {
        private readonly List<DefaultCommand> _Commands;

        internal CommandCollection(params DefaultCommand[] commands)
        {
            _Commands = new List<DefaultCommand>(commands);
        }

        /// <summary>
        /// The command with that name, or null.
        /// </summary>
        public DefaultCommand Find(string name)
        {
            return _Commands.Find(c => c.Name == name);
        }

        public IEnumerator<DefaultCommand> GetEnumerator()
        {
            return _Commands.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
