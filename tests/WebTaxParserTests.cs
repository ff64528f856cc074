/*
 * Tests for WebTaxParser: each test builds a small portal XML document, parses it, and reads the
 * key fields back. The first test uses a full filing. The second checks the fallbacks when fields
 * are missing or not numeric.
 */
using System.Linq;
using System.Text;
using System.Xml.Linq;
using RConnect.Definitions;
using Xunit;

namespace Elrovia.Elster.Tests
{
    public class WebTaxParserTests
    {
        /// <summary>
        /// The four string arguments are XML fragments inserted as they are, so a test chooses
        /// which Kopf and Meta elements exist. The TransferHeader holds "Ä" so the copied Elster
        /// block can be checked for non-ASCII text.
        /// </summary>
        private static XElement Filing(string nutzdatenHeader, string stNr, string aktenzeichen, string testmerker)
        {
            return XElement.Parse(
                "<Portal xmlns:e='http://www.elster.de/elsterxml/schema/v11'><Kopf><Verfahren>ElsterAnmeldung</Verfahren>" +
                "<DatenArt>UStVA</DatenArt><DatenLieferant>Muster GmbH</DatenLieferant>" + testmerker + "<EricVersion>41.2.6</EricVersion></Kopf>" +
                "<Meta><Unterfallart>50</Unterfallart><Zeitraum>2023</Zeitraum>" + stNr + aktenzeichen + "</Meta>" +
                "<Datensatz><e:Elster><e:TransferHeader>Ä</e:TransferHeader>" + nutzdatenHeader + "</e:Elster></Datensatz></Portal>");
        }

        [Fact]
        public void ParseReadsKeyFieldsAndCopiesElsterBlock()
        {
            var parser = new WebTaxParser(Filing("<NutzdatenHeader><Empfaenger>9198</Empfaenger></NutzdatenHeader>",
                "<StNr>9198012345678</StNr>", "<Aktenzeichen>AZ-1</Aktenzeichen>", "<Testmerker>700000004</Testmerker>"));

            Assert.Equal("ElsterAnmeldung", parser.Verfahren);
            Assert.Equal("UStVA", parser.Datenart);
            Assert.Equal("Muster GmbH", parser.Datenlieferant);
            Assert.Equal(50, parser.Unterfallart);
            Assert.Equal(2023, parser.Year);
            Assert.Equal("9198012345678", parser.Steuernummer);
            Assert.Equal("AZ-1", parser.Aktenzeichen);
            Assert.Equal(9198, parser.FinanzamtsNummer);
            // A Testmerker element is present here, while the second test has none and expects
            // false.
            Assert.True(parser.IsTestfall);
            Assert.Equal("41.2.6", parser.EricVersion);

            // 0xEF is the first byte of a UTF-8 byte order mark, so ElsterXml must start directly
            // with the XML.
            Assert.NotEqual(0xEF, parser.ElsterXml[0]);
            var elster = XElement.Parse(Encoding.UTF8.GetString(parser.ElsterXml));
            Assert.Equal("Elster", elster.Name.LocalName);
            Assert.Equal("Ä", elster.Elements().First().Value);
        }

        [Fact]
        public void MissingFieldsFallBackAndNonNumericValuesGiveZero()
        {
            // Elster has no namespace here, unlike in Filing, and Kopf, StNr, Aktenzeichen and
            // Testmerker are absent.
            var parser = new WebTaxParser(XElement.Parse(
                "<P><Unterfallart>x</Unterfallart><Zeitraum>2023-01</Zeitraum><NutzdatenHeader><Empfaenger>FA</Empfaenger></NutzdatenHeader><Datensatz><Elster/></Datensatz></P>"));

            // "x" and "2023-01" are not plain integers, so Unterfallart and Year both come out as
            // 0.
            Assert.Equal(0, parser.Unterfallart);
            Assert.Equal(0, parser.Year);
            Assert.Equal(0, parser.FinanzamtsNummer);
            // Without StNr the tax-office number stands in; the Aktenzeichen takes the raw (missing) StNr first.
            Assert.Equal("0", parser.Steuernummer);
            Assert.Null(parser.Aktenzeichen);
            Assert.False(parser.IsTestfall);
        }
    }
}
