// Stand-in for the host's work item base of a list: view, commands, document properties, help and print hooks.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elrovia.Framework.Library.Commands;
using Elrovia.Framework.Library.WorkItemProperties;
using Elrovia.Framework.Resources;
using Elrovia.Host;
using Elrovia.Kernel;
using Elrovia.Print.Interfaces;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;

namespace Elrovia.Framework.Library
{
    public class ElroviaWorkItem<TView, TIView> : ElroviaBaseWorkItem, IHostedWorkItem where TView : Control, new()
    {
        public const string UIExtensionSiteSmartpart = "Smartpart";
        public const string UIExtensionSiteSmartpartTools = "SmartpartTools";
        public const string UIExtensionSiteEdit = "Edit";

        private TView _View;

        public virtual ISmartPartInfo SmartPartInfo
        {
            get { return new SmartPartInfo(); }
        }

        /// <summary>
        /// The view, created on first use and added to Items (which creates its [CreateNew] presenter).
        /// </summary>
        public TView View
        {
            get
            {
                if (_View == null)
                {
                    _View = new TView();
                    Items.Add(_View, "View");
                }
                return _View;
            }
        }

        /// <summary>
        /// The document's stored properties (empty until the host loads them).
        /// </summary>
        public PropertyContainer Properties { get; private set; } = new PropertyContainer(null, null);

        public List<CommandHolder> CommandHolders { get; } = new List<CommandHolder>();

        public virtual void Refresh()
        {
        }

        public virtual List<ISection> GetPrintData()
        {
            return new List<ISection>();
        }

        protected virtual HelpContext GetDefaultHelpContext(bool helpForDocumentCalled)
        {
            return null;
        }

        protected virtual void BuildUpCommands()
        {
        }

        protected virtual void OnShown(DataEventArgs<ViewPresenterPair<TIView>> e)
        {
        }

        /// <summary>
        /// The properties dialog was closed; nothing is held open for it here.
        /// </summary>
        protected void OnClosed(bool permitted, int personId)
        {
        }

        Control IHostedWorkItem.View => View;

        PropertyContainer IHostedWorkItem.Properties
        {
            get { return Properties; }
            set { Properties = value; }
        }

        void IHostedWorkItem.BuildUpCommands()
        {
            BuildUpCommands();
        }

        void IHostedWorkItem.OnShown()
        {
            OnShown(new DataEventArgs<ViewPresenterPair<TIView>>(new ViewPresenterPair<TIView>((TIView)(object)View)));
        }

        HelpContext IHostedWorkItem.GetDefaultHelpContext()
        {
            return GetDefaultHelpContext(false);
        }

        protected CommandHolder BuildCommand(CommandTypes type, string name, string text)
        {
            return BuildCommand(type, name, text, null, null, null);
        }

        protected CommandHolder BuildCommand(CommandTypes type, string name, string text, Icon image)
        {
            return BuildCommand(type, name, text, image, null, null);
        }

        protected CommandHolder BuildCommand(CommandTypes type, string name, string text, Icon image, IList<string> sites)
        {
            return BuildCommand(type, name, text, image, sites, null);
        }

        /// <summary>
        /// A holder for the UI sites named (siteTypes is not used by this stand-in). The command itself is created in Commands.
        /// </summary>
        protected CommandHolder BuildCommand(CommandTypes type, string name, string text, Icon image, IList<string> sites, List<CommandTypes> siteTypes)
        {
            if (type != CommandTypes.Separator)
            {
                _ = Commands[name];
            }
            return new CommandHolder { Type = type, Name = name, Text = text, Image = image, Sites = sites ?? new List<string>() };
        }

        /// <summary>
        /// As above; the description becomes the tool tip (group and index are not used by this stand-in).
        /// </summary>
        protected CommandHolder BuildCommand(CommandTypes type, string name, string text, string description, string group, Icon image, int index, IList<string> sites, List<CommandTypes> siteTypes)
        {
            CommandHolder holder = BuildCommand(type, name, text, image, sites, siteTypes);
            holder.ToolTip = description;
            return holder;
        }

        /// <summary>
        /// A button with the stock icon and the name as caption.
        /// </summary>
        protected CommandHolder BuildDefaultButton(string name, IList<string> sites, Icon image)
        {
            return BuildCommand(CommandTypes.Button, name, ResourceAccess.GetText(name), image ?? ResourceAccess.GetIcon(name), sites);
        }
    }
}
