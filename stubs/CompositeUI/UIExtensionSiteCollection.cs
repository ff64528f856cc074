// Stand-in for the Composite UI registry of UI extension sites (site name -> UI element).
using System.Collections.Generic;

namespace Microsoft.Practices.CompositeUI.UIElements
{
    public class UIExtensionSiteCollection : Dictionary<string, object>
    {
        public void RegisterSite(string siteName, object uiElement)
        {
            this[siteName] = uiElement;
        }

        public void UnregisterSite(string siteName)
        {
            Remove(siteName);
        }
    }
}
