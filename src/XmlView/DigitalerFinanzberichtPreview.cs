/*
 * Renders XML as HTML with an XSLT stylesheet taken from the project resources. The XML is written
 * to a temporary file, then transformed into a temporary HTML file with the same GUID prefix, and
 * that HTML path is returned. The input file is deleted even when the transform throws, but the
 * HTML file is not deleted here.
 */
namespace Elrovia.Elster.Versendeliste.XmlView;

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

internal class DigitalerFinanzberichtPreview
    {

    public string CreatePreview(string xml)
    {
        var guid = Guid.NewGuid().ToString();
        var inputFilename = Path.Combine(Path.GetTempPath(), $"{guid}_preview.xml");
        var outputFilename = Path.Combine(Path.GetTempPath(), $"{guid}_preview.html");

        #region XSLT laden und Code erstellen

        var xsl = new XslCompiledTransform();
        string resource = Properties.Resources.DigitalerFinanzberichtPreviewXslt;
        using var xmlReader = XmlReader.Create(new StringReader(resource));
        xsl.Load(xmlReader);

        #endregion

        // The XML text is written with ISO-8859-1 encoding before the stylesheet reads it.
        File.WriteAllText(inputFilename, xml, Encoding.GetEncoding("ISO-8859-1"));
        try
        {
            xsl.Transform(inputFilename, outputFilename);
        }
        finally
        {
            if (File.Exists(inputFilename))
                File.Delete(inputFilename);
        }
        return outputFilename;
    }
}
