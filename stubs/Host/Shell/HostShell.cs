// Stand-in for the host program's shell window, status bar, properties dialog, print preview and user rights (the host is not here).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elrovia.Framework.Library.Commands;
using Elrovia.Framework.Library.Services;
using Elrovia.Framework.Library.WorkItemProperties;
using Elrovia.Kernel.Services;
using Elrovia.Kernel.Views;
using Elrovia.Print.Interfaces;

namespace Elrovia.Host
{
    /// <summary>
    /// The window a list opens in: menus (Datei, Bearbeiten, Ansicht, Hilfe), the view with its toolbar, the status bar.
    /// Its sites: "Smartpart" (the view's toolbar), "Edit" and "View" (the menus).
    /// </summary>
    internal class HostShell : Form, IStatusInformationService
    {
        internal HostShell(HostSession session, Control view, string title)
        {
            Text = title;
            Size = new Size(1100, 650);
            StartPosition = FormStartPosition.CenterScreen;
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("&Datei");
            file.DropDownItems.Add(new ToolStripMenuItem("&Eigenschaften…", null, (s, e) => session.ShowProperties()));
            file.DropDownItems.Add(new ToolStripMenuItem("&Seitenansicht…", null, (s, e) => session.ShowPrintPreview()) { ShortcutKeys = Keys.Control | Keys.P });
            file.DropDownItems.Add(new ToolStripMenuItem("&Aktualisieren", null, (s, e) => session.Refresh()) { ShortcutKeys = Keys.F5 });
            file.DropDownItems.Add(new ToolStripMenuItem("&Beenden", null, (s, e) => Close()));
            var edit = new ToolStripMenuItem("&Bearbeiten");
            var show = new ToolStripMenuItem("&Ansicht");
            var help = new ToolStripMenuItem("&Hilfe");
            help.DropDownItems.Add(new ToolStripMenuItem("&Hilfe", null, (s, e) => session.ShowHelp()) { ShortcutKeys = Keys.F1 });
            menu.Items.AddRange(new ToolStripItem[] { file, edit, show, help });
            var status = new StatusStrip();
            status.Items.Add(Status);

            ToolStrip toolBar = (view as ElroviaView)?.ToolBar ?? new ToolStrip();
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
            if (toolBar.Parent == null)
            {
                Controls.Add(toolBar);
            }
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;
            session.WorkItem.UIExtensionSites.RegisterSite("Smartpart", new ToolCommandCollection(toolBar.Items, true));
            session.WorkItem.UIExtensionSites.RegisterSite("Edit", new ToolCommandCollection(edit.DropDownItems, false));
            session.WorkItem.UIExtensionSites.RegisterSite("View", new ToolCommandCollection(show.DropDownItems, false));
            FormClosed += (s, e) => session.TearDown();
        }

        internal ToolStripStatusLabel Status { get; } = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };

        public string StatusText
        {
            set { Status.Text = value; }
        }

        /// <summary>
        /// The pages get the container before they are shown; OK applies the changes when a page has some (not while
        /// one has errors); the work item hears of the closing either way.
        /// </summary>
        internal static DialogResult ShowProperties(ISupportsProperties target, PropertyContainer container, IWin32Window owner)
        {
            List<PropertyView> pages = target.Pages;
            using (Form form = Dialog("Eigenschaften", new Size(480, 320)))
            {
                var tabs = new TabControl { Dock = DockStyle.Fill };
                foreach (PropertyView page in pages)
                {
                    page.PropertyContainer = container;
                    page.Dock = DockStyle.Fill;
                    var tab = new TabPage(page.PageKey);
                    tab.Controls.Add(page);
                    tabs.TabPages.Add(tab);
                }
                Button ok = AddButtons(form, tabs, "OK", "Abbrechen");
                ok.Click += (s, e) =>
                {
                    if (target.HasErrors)
                    {
                        MessageBox.Show(form, "Die Eigenschaften enthalten Fehler.", form.Text);
                        return;
                    }
                    if (pages.Any(p => p.DataChanged))
                    {
                        target.ApplyChanges();
                    }
                    form.DialogResult = DialogResult.OK;
                };
                DialogResult result = form.ShowDialog(owner);
                foreach (PropertyView page in pages)
                {
                    page.Parent = null;
                }
                target.OnClosed(result == DialogResult.OK);
                return result;
            }
        }

        /// <summary>
        /// A plain preview: per section its name, the header values and a line per row.
        /// </summary>
        internal static void ShowPrintPreview(List<ISection> sections, IWin32Window owner)
        {
            var text = new StringBuilder();
            foreach (ISection section in sections)
            {
                text.AppendLine(section.Name).AppendLine();
                foreach (INamedValue value in section.DocumentInformations)
                {
                    text.AppendLine(value.Name + ": " + value.GetFormattedValue());
                }
                text.AppendLine();
                foreach (INamedValueCollection row in section.DataInformations)
                {
                    text.AppendLine(string.Join(" | ", row.Select(v => v.GetFormattedValue())));
                }
                text.AppendLine();
            }
            using (Form form = Dialog("Seitenansicht", new Size(800, 600)))
            {
                var page = new TextBox { Name = "Seite", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill,
                    Font = new Font(FontFamily.GenericMonospace, 9), Text = text.ToString() };
                AddButtons(form, page, null, "Schließen");
                form.ShowDialog(owner);
            }
        }

        private static Form Dialog(string text, Size size)
        {
            return new Form { Text = text, Size = size, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
        }

        /// <summary>
        /// Puts content above a row of buttons (an OK button if okText is given, and a cancel button); returns the OK button.
        /// </summary>
        private static Button AddButtons(Form form, Control content, string okText, string cancelText)
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel };
            bar.Controls.Add(cancel);
            form.CancelButton = cancel;
            Button ok = null;
            if (okText != null)
            {
                ok = new Button { Text = okText };
                bar.Controls.Add(ok);
                form.AcceptButton = ok;
            }
            form.Controls.Add(content);
            form.Controls.Add(bar);
            return ok;
        }
    }

    /// <summary>
    /// Grants every single right but those the user lacks.
    /// </summary>
    internal class HostUserRights : IUserRightsManagement
    {
        private readonly List<int> _Missing;

        internal HostUserRights(List<int> missing)
        {
            _Missing = missing;
        }

        public bool HatEinzelrecht(int personId, bool istKanzlei, int recht)
        {
            return !_Missing.Contains(recht);
        }
    }
}
