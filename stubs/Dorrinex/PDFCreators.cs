// Stand-in for the annual-accounts modules' preview creators (the modules are not here).
using Dorrinex.Windows.PDFBase;

namespace Dorrinex.App.Abschluss.DiFin
{
    public class DiFinPDFCreator : PreviewPdfCreatorBase
    {
    }
}

namespace Dorrinex.App.Abschluss.EBilanz
{
    public class EBilanzPDFCreator : PreviewPdfCreatorBase
    {
    }
}
