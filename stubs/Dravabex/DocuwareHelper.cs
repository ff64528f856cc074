// Stand-in for the archive's client library (the archive server is not here).
using Interop.WACyDMSInterface;

namespace DRAVABEX.Applications.Global.Docuware
{
    public class DocuwareHelper
    {
        public enum StoreFilesSource
        {
            ElsterList
        }

        public void Login()
        {
        }

        public void Logout()
        {
        }

        public void StoreFiles(string[] files, ref Document doc, string customData, bool flag1, bool flag2, StoreFilesSource source, bool mitIndexPflege, bool toBasket)
        {
        }
    }
}
