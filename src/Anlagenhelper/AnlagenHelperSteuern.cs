/*
 * Collects the attachments embedded in the order's ELSTER XML and shows them in a modal
 * ViewElsterAnhaenge dialog centred on its parent; GetAnlagen returns an empty list.
 */
namespace Elrovia.Elster.Versendeliste.Anlagenhelper
    {
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Elrovia.Elster.Versendeliste.Data.DataContract;

    using DRAVABEX.Extensions;

    internal class AnlagenHelperSteuern : AnlagenHelper
        {
        public AnlagenHelperSteuern(Auftrag auftrag) : base(auftrag)
            {
            }

        public override List<string> GetAnlagen()
            {
            return new List<string>();
            }

        public override void ZeigeAnlage()
            {
            var attachmentList = new List<eNachrichtenAnhang>();

            // Elements are matched by local name, so namespaces are ignored and Anhang elements
            // are found at any depth. XML that is invalid or null makes XElement.Parse throw.
            var elements = XElement.Parse(this.Auftrag.AuftragDetail.ElsterXml)
                                   .Descendants()
                                   .Where(p => p.Name.LocalName == "Anhang");

            foreach (var element in elements)
                {
                // Takes the first matching descendant, however deeply it is nested inside the
                // Anhang.
                var attachmentName = element.Descendants().FirstOrDefault(p => p.Name.LocalName == "Dateibezeichnung");
                var attachmentContent = element.Descendants().FirstOrDefault(p => p.Name.LocalName == "Dateiinhalt");

                // Entries with a missing or empty name or content are skipped without notice.
                if (attachmentName != null && attachmentContent != null
                    && attachmentName.Value.HasValue() == true && attachmentContent.Value.HasValue() == true)
                    {
                    var attachment = new eNachrichtenAnhang();
                    attachment.DateiName = attachmentName.Value;
                    attachment.DateiAsBase64String = attachmentContent.Value;
                    // The hint is the name with .pdf appended, e.g. Bescheid becomes Bescheid.pdf.
                    attachment.Hinweis = $"{attachment.DateiName}.pdf";

                    attachment.ElsterAnhaengeQuelle = 2;
                    attachmentList.Add(attachment);
                    }
                }

            // With no usable attachments, nothing is shown and no message appears.
            if (attachmentList.Any() == false) return;

            var viewElsterAnhaengeCopied = new Views.ViewElsterAnhaenge(attachmentList);
            viewElsterAnhaengeCopied.StartPosition = FormStartPosition.CenterParent;
            viewElsterAnhaengeCopied.ShowDialog();
            }
        }
    }
