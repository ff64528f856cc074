// Stand-in for the host's document properties pages and the interface of a work item that offers them.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elrovia.Framework.Library.WorkItemProperties
{
    public interface ISupportsProperties
    {
        PropertyList DefaultProperties { get; }

        bool HasErrors { get; }

        List<PropertyView> Pages { get; }

        void OnClosed(bool permitted);

        void ApplyChanges();

        void Refresh();
    }

    public enum PropertyGroupNames
    {
        Core
    }

    public abstract class PropertyView : UserControl
    {
        protected Panel pnlContainer;

        protected PropertyView()
        {
            pnlContainer = new Panel { Name = "pnlContainer", Dock = DockStyle.Fill };
            Controls.Add(pnlContainer);
        }

        /// <summary>
        /// Raised when the page's change state changed.
        /// </summary>
        public event EventHandler ViewChanged;

        public abstract string PageKey { get; }

        public abstract PropertyContainer PropertyContainer { get; set; }

        public abstract PropertyGroupNames Group { get; }

        public abstract bool DataChanged { get; }

        public bool HasErrors { get; protected set; }

        /// <summary>
        /// Writes the page's values into its container; true on success.
        /// </summary>
        public abstract bool Persist();

        protected void OnViewChanged()
        {
            ViewChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class PropertyViewExtensions
    {
        /// <summary>
        /// Disposes the pages.
        /// </summary>
        public static void Terminate(this IEnumerable<PropertyView> pages)
        {
            if (pages == null)
            {
                return;
            }
            foreach (PropertyView page in pages)
            {
                page.Dispose();
            }
        }

        /// <summary>
        /// Writes every page's values into its container.
        /// </summary>
        public static void PersistsPropertyPages(this IEnumerable<PropertyView> pages)
        {
            if (pages == null)
            {
                return;
            }
            foreach (PropertyView page in pages)
            {
                page.Persist();
            }
        }
    }
}
