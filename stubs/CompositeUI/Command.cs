// Stand-in for the Composite UI command, its status and the handler attribute.
using System;

namespace Microsoft.Practices.CompositeUI.Commands
{
    public class Command
    {
        private CommandStatus _Status;

        public Command(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Raises Changed when it changes, so the UI items of the command can follow.
        /// </summary>
        public CommandStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The handlers of the command ([CommandHandler] methods).
        /// </summary>
        public event EventHandler ExecuteAction;

        public event EventHandler Changed;

        /// <summary>
        /// Runs the handlers with the command as sender.
        /// </summary>
        public void Execute()
        {
            ExecuteAction?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum CommandStatus
    {
        Enabled,
        Disabled
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }
}
