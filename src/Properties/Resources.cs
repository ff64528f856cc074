using System.Resources;

namespace Elrovia.Elster.Versendeliste.Properties
{
    /// <summary>
    /// Strings of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _ResourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                {
                    _ResourceManager = new ResourceManager("Elrovia.Elster.Versendeliste.Properties.Resources", typeof(Resources).Assembly);
                }

                return _ResourceManager;
            }
        }

        /// <summary>
        /// XSLT 1.0 that renders the XML of a digital financial report as an HTML page.
        /// </summary>
        internal static string DigitalerFinanzberichtPreviewXslt
        {
            get { return ResourceManager.GetString("DigitalerFinanzberichtPreviewXslt"); }
        }
    }
}
